/*
 * Shows one recorder channel: its live values, a chart of its history, and the hour and day
 * averages, maximum and minimum of the plotted points. Prepare stores the channel id. Initialize
 * then loads the channel and builds ChartData from it and the saved graph settings. The first
 * ViewAppeared fetches history up to now and subscribes to channel updates, and ViewDisappearing
 * undoes that subscription. Each chart change reaches the view by raising Interaction with the
 * object that ChartData returns. The date and Y-axis dialogs are opened with this view model as
 * their IDialogClose, so their results come back through Close, which reloads the chart and stores
 * the choice in graph settings.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Jalmenex.Base;
using Registrator.Core;
using Registrator.Core.Models;
using Registrator.Core.Models.Managment;
using Registrator.DAL;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Registrator.UI.ViewModels
{
    public class ChannelViewModel : MvxViewModel<int>, IToolbar, IDialogClose
    {
        private readonly ICustomNavigation _navigationService;
        private readonly IManagmentFacade _managment;
        private readonly ICustomNavigation _customNavigation;
        /// <summary>
        /// Carries each chart update object to the view; every load, live append, filter and reload
        /// in this class ends by raising it.
        /// </summary>
        private MvxInteraction<NewChartDataInteraction> _interaction = new MvxInteraction<NewChartDataInteraction>();
        public IMvxInteraction<NewChartDataInteraction> Interaction => _interaction;
        /// <summary>
        /// Set in Prepare and read by Initialize, so Prepare has to run first.
        /// </summary>
        private int _channelId;
        private Channel _channel;
        private bool _isLoadingData;
        /// <summary>
        /// True while a history fetch or a dialog result is being applied.
        /// </summary>
        public bool IsLoadingData
        {
            get { return _isLoadingData; }
            set
            {
                if (_isLoadingData == value)
                    return;

                _isLoadingData = value;
                RaisePropertyChanged(() => IsLoadingData);
            }
        }

        private int _chartLoadProgress;
        public int ChartLoadProgress
        {
            get { return _chartLoadProgress; }
            set
            {
                if (_chartLoadProgress == value)
                    return;

                _chartLoadProgress = value;
                RaisePropertyChanged(() => ChartLoadProgress);
            }
        }


        private ChannelModel _model;
        public ChannelModel Model
        {
            get { return _model; }
            set
            {
                if (Equals(_model, value))
                    return;

                _model = value;
                RaisePropertyChanged(() => Model);
            }
        }

        private ChartOneChannelDataModel _chartData;
        public ChartOneChannelDataModel ChartData
        {
            get { return _chartData; }
            set
            {
                if (Equals(_chartData, value))
                    return;

                _chartData = value;
                // Bindings to these commands are refreshed along with ChartData, since each of
                // these commands acts on the current ChartData.
                RaisePropertyChanged(() => OpenFilterCommand);
                RaisePropertyChanged(() => PlayCommand);
                RaisePropertyChanged(() => PauseCommand);
                RaisePropertyChanged(() => SetMaxMinYCommand);
                RaisePropertyChanged(() => ChartData);
            }
        }

        private ValueOrError<double> _averageHour;
        public ValueOrError<double> AverageHour
        {
            get { return _averageHour; }
            set
            {
                if (Equals(_averageHour, value))
                    return;

                _averageHour = value;
                RaisePropertyChanged(() => AverageHour);
            }
        }

        private ValueOrError<double> _averageDay;
        public ValueOrError<double> AverageDay
        {
            get { return _averageDay; }
            set
            {
                if (Equals(_averageDay, value))
                    return;

                _averageDay = value;
                RaisePropertyChanged(() => AverageDay);
            }
        }

        private ValueOrError<double> _maxValue;
        public ValueOrError<double> MaxValue
        {
            get { return _maxValue; }
            set
            {
                if (Equals(_maxValue, value))
                    return;

                _maxValue = value;
                RaisePropertyChanged(() => MaxValue);
            }
        }

        private ValueOrError<double> _minValue;
        public ValueOrError<double> MinValue
        {
            get { return _minValue; }
            set
            {
                if (Equals(_minValue, value))
                    return;

                _minValue = value;
                RaisePropertyChanged(() => MinValue);
            }
        }

        /// <summary>
        /// WINDOW is the 24-hour span that PlayCommand falls back to when the loaded data reaches
        /// further back than that.
        /// </summary>
        public readonly TimeSpan WINDOW = TimeSpan.FromDays(1);
        public readonly TimeSpan MINIMUM_RANGE = TimeSpan.FromSeconds(60);

        public ChannelViewModel(ICustomNavigation navigationService, IManagmentFacade managment, ICustomNavigation customNavigation)
        {
            _navigationService = navigationService;
            _managment = managment;
            _customNavigation = customNavigation;

            // Starting with empty objects lets bindings read Model and the four statistics before
            // any data arrives; CalculateMinMax later fills their Value in place instead of
            // replacing them.
            Model = new ChannelModel();
            AverageHour = new ValueOrError<double>();
            AverageDay = new ValueOrError<double>();
            MaxValue = new ValueOrError<double>();
            MinValue = new ValueOrError<double>();
        }

        public override void Prepare(int parameter)
        {
            _channelId = parameter;
        }

        public override async Task Initialize()
        {
            // ChartData and Model are built from the channel read here, and ViewAppeared relies on
            // both _channel and ChartData being set.
            var channelResult = _managment.GetChannel(_channelId);
            _channel = channelResult.Data;

            ChartData = new ChartOneChannelDataModel(_channel, _managment.GetGraphSettings());

            Model.Update(_channel);

            IsLoadingData = false;
        }

        /// <summary>
        /// Guards ViewAppeared so the history fetch and the OnChannelsUpdated subscription happen
        /// once per visit; ViewDisappearing clears it.
        /// </summary>
        private bool _isSubscribe;
        public override async void ViewAppeared()
        {
            base.ViewAppeared();

            if (!_isSubscribe)
            {
                _isSubscribe = true;
                IsLoadingData = true;
                ChartLoadProgress = 0;

                // History is fetched on a pool thread from ChartData's actual start up to now,
                // with progress written to ChartLoadProgress; the token lets ViewDisappeared
                // cancel the fetch.
                var dataResult = await Task.Run(() => _managment.GetData(new Progress<int>(progress =>
                {
                    ChartLoadProgress = progress;
                }), (byte)_channel.Number, ChartData.GetStartActual(), DateTime.Now, _tokenSource.Token));


                // On error this returns before subscribing to OnChannelsUpdated, with
                // IsLoadingData cleared.
                if (dataResult.IsError)
                {
                    var error = dataResult.ErrorCode;
                    IsLoadingData = false;
                    return;
                }

                var historyData = dataResult.Data;
                // LoadActualData turns the fetched points and config into the chart update that
                // the view receives.
                var interaction = ChartData.LoadActualData(historyData.Data, historyData.Config);
                _interaction.Raise(interaction);
                CalculateMinMax();

                // Subscribing only after the history is loaded means live points are appended only
                // once the history is already in ChartData.
                _managment.OnChannelsUpdated += UpdateChannels;

                IsLoadingData = false;
            }
        }

        /// <summary>
        /// ViewDisappeared cancels the current token source and replaces it with a fresh one, so
        /// later GetData calls receive a usable token.
        /// </summary>
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();
        public override void ViewDisappeared()
        {
            _tokenSource.Cancel();
            _tokenSource = new CancellationTokenSource();

            base.ViewDisappeared();
        }

        /// <summary>
        /// The channel in each batch whose Id matches this one updates Model and is appended to the
        /// chart. The view is told only while ChartData is Live, so a paused chart keeps its view
        /// while data still accumulates. Statistics are recalculated after every batch, even one
        /// without this channel.
        /// </summary>
        private void UpdateChannels(object sender, IEnumerable<Channel> freshChannels)
        {
            foreach (var channel in freshChannels)
            {
                if (channel.Id == _channel.Id)
                {
                    Model.Update(channel);

                    var interaction = ChartData.AddLiveData(channel);
                    if (ChartData.DataState == ChartOneChannelDataModel.State.Live)
                        _interaction.Raise(interaction);
                }
            }
            CalculateMinMax();
        }

        /// <summary>
        /// Recomputes the four statistics from the points ChartData exposes for calculation, using
        /// the register precision; with no points the previous values stay. The tuple is read as
        /// max, min, day average, hour average.
        /// </summary>
        private async void CalculateMinMax()
        {
            if(ChartData.GetChannelForCalc().Count > 0)
            {
                var res = await _managment.CalculateMinMax(ChartData.GetChannelForCalc().ToList(), _channel.Register.Precision);

                AverageDay.Value = res.Item3;
                AverageHour.Value = res.Item4;
                MaxValue.Value = res.Item1;
                MinValue.Value = res.Item2;
            }
        }

        private MvxRelayCommand _openSettingCommand;
        /// <summary>
        /// Opens the channel editor with this channel, tagged with ChannelPage as the place to
        /// return to.
        /// </summary>
        public IMvxCommand OpenSettingCommand => _openSettingCommand ?? (_openSettingCommand = new MvxRelayCommand(() => {
            _navigationService.Navigate<ChannelEditViewModel, KeyValuePair<BackChannelNavigation, Channel>>(new KeyValuePair<BackChannelNavigation, Channel>(BackChannelNavigation.ChannelPage, _channel));
        }, TimeSpan.FromSeconds(1)));


        /// <summary>
        /// Opens the date-time filter on the current archive range; passing this makes the dialog's
        /// result arrive in Close.
        /// </summary>
        public IMvxCommand OpenFilterCommand => _openFilterCommand ?? (_openFilterCommand = new MvxRelayCommand(() => {
            _navigationService.Navigate<DialogDateTimeFilterViewModel, DialogDateTimeFilterModel>(new DialogDateTimeFilterModel(ChartData.ArchiveBeginDate, ChartData.ArchiveEndDate, DateTimeFilterType.DateTime, this, 7));
        }, TimeSpan.FromSeconds(1)));



        private MvxRelayCommand _openFilterCommand;
        /// <summary>
        /// Acts on whichever dialog model type result is; any other result only clears
        /// IsLoadingData at the end.
        /// </summary>
        public async void Close(object result)
        {
            IsLoadingData = true;
            var dateTimeFilterModel = result as DialogDateTimeFilterModel;
            if (dateTimeFilterModel != null)
            {
                ChartLoadProgress = 0;
                // The current range is kept so it can be put back if the fetch fails.
                var previousStart = ChartData.Start;
                var previousBeginDate = ChartData.ArchiveBeginDate;
                var previousEndDate = ChartData.ArchiveEndDate;
                ChartData.Start = dateTimeFilterModel.StartDateTime.Ticks;
                ChartData.ArchiveBeginDate = dateTimeFilterModel.StartDateTime;
                ChartData.ArchiveEndDate = dateTimeFilterModel.FinishDateTime;
                // A new archive range is saved in graph settings with the chosen start ticks, but
                // only after the fetch succeeds. On error the previous dates are restored and the
                // method returns with IsLoadingData cleared.
                var dataResult = await _managment.GetData(new Progress<int>(progress =>
                {
                    ChartLoadProgress = progress;
                }), (byte)_channel.Number, ChartData.ArchiveBeginDate, ChartData.ArchiveEndDate, _tokenSource.Token);

                if (dataResult.IsError)
                {
                    var error = dataResult.ErrorCode;
                    ChartData.Start = previousStart;
                    ChartData.ArchiveBeginDate = previousBeginDate;
                    ChartData.ArchiveEndDate = previousEndDate;
                    IsLoadingData = false;
                    return;
                }

                var graphSettings = _managment.GetGraphSettings();
                // The Y-axis settings are carried over unchanged; only the start is replaced.
                _managment.SetGraphSettings(new GraphSettings(graphSettings.IsMaxMinYSetted, graphSettings.MinY, graphSettings.MaxY, dateTimeFilterModel.StartDateTime.Ticks));
                var archiveData = dataResult.Data;
                var interaction = ChartData.LoadArchiveData(archiveData.Data, archiveData.Config);
                _interaction.Raise(interaction);
            }

            var dialogAxisYFilter = result as DialogAxisYFilterModel;
            if (dialogAxisYFilter != null)
            {
                // Turning the bound off stores the default 0 to 100 range, with the filter begin
                // as start, and returns without rebuilding the chart.
                if (!dialogAxisYFilter.IsEnabled)
                {
                    ChartData.IsMaxMinYSetted = false;
                    _managment.SetGraphSettings(new GraphSettings(false, 0, 100, ChartData.FilterBeginDate.Ticks));
                    IsLoadingData = false;
                    return;
                }
                IsLoadingData = true;

                ChartData.IsMaxMinYSetted = dialogAxisYFilter.IsEnabled;
                ChartData.MaxY = dialogAxisYFilter.MaxY;
                ChartData.MinY = dialogAxisYFilter.MinY;
                // Unlike the disabled case, the start saved here is ChartData.Start.
                _managment.SetGraphSettings(new GraphSettings(dialogAxisYFilter.IsEnabled, dialogAxisYFilter.MinY, dialogAxisYFilter.MaxY, ChartData.Start));
                // The chart is rebuilt by ChartData alone, without a GetData call.
                var interaction = ChartData.ReloadData();
                _interaction.Raise(interaction);

                IsLoadingData = false;
            }
            IsLoadingData = false;
        }

        private MvxRelayCommand _playCommand;
        private MvxRelayCommand _pauseCommand;
        /// <summary>
        /// Resumes the live view. It does nothing if the chart is already Live; otherwise it
        /// toggles the state and picks the filter range to show.
        /// </summary>
        public IMvxCommand PlayCommand => _playCommand ?? (_playCommand = new MvxRelayCommand(() =>
        {
            if (ChartData.DataState == ChartOneChannelDataModel.State.Live)
                return;

            ChartData.PlayStop();

            var graphSettings = _managment.GetGraphSettings();
            // A saved start wins; without one the first loaded point is used, or now when there
            // are no points.
            var defaultStart = graphSettings.Start <= 0
                ? (ChartData.Data.Channel?.FirstOrDefault()?.DateTime ?? DateTime.Now)
                : new DateTime(graphSettings.Start);
            var defaultFinish = ChartData.Data.Channel?.LastOrDefault()?.DateTime ?? DateTime.Now;

            // Example: with no saved start, a first point three days ago and a last point ten
            // minutes ago, three days is not under WINDOW, so the range becomes the 24 hours
            // ending at that last point. With a first point two hours ago, the whole loaded span
            // is shown.
            if (graphSettings.Start > 0 || DateTime.Now - defaultStart < WINDOW)
            {
                ChartData.FilterBeginDate = defaultStart;
                ChartData.FilterEndDate = defaultFinish;
            }
            else
            {
                ChartData.FilterBeginDate = defaultFinish.AddHours(WINDOW.TotalHours * (-1));
                ChartData.FilterEndDate = defaultFinish;
            }

            var interaction = ChartData.GetActualByLive();
            _interaction.Raise(interaction);
        }, TimeSpan.FromSeconds(1)));

        /// <summary>
        /// Only leaves Live; when the chart is not Live it does nothing, so pressing it again
        /// cannot restart the chart.
        /// </summary>
        public IMvxCommand PauseCommand => _pauseCommand ?? (_pauseCommand = new MvxRelayCommand(() =>
        {
            if (ChartData.DataState == ChartOneChannelDataModel.State.Live)
                ChartData.PlayStop();
        }, TimeSpan.FromSeconds(1)));


        private IMvxCommand _setMaxMinYCommand;
        private MvxRelayCommand _backCommand;

        public IMvxCommand SetMaxMinYCommand => _setMaxMinYCommand ?? (_setMaxMinYCommand = new MvxRelayCommand(() => {
            // The dialog opens with the current bounds and reports back through Close.
            _navigationService.Navigate<DialogAxisYFilterViewModel, DialogAxisYFilterModel>(new DialogAxisYFilterModel(ChartData.IsMaxMinYSetted, ChartData.MinY, ChartData.MaxY, this));
        }, TimeSpan.FromSeconds(1)));

        /// <summary>
        /// Called with a new visible time range; the chart is refiltered only when ChartData says
        /// the range needs it.
        /// </summary>
        public void CallFilter(DateTime start, DateTime end)
        {
            if (ChartData.NeedToFilter(start, end))
            {
                _interaction.Raise(ChartData.GetFilter());
            }
        }
        /// <summary>
        /// Same as above, for a range given as numbers.
        /// </summary>
        public void CallFilter(double start, double end)
        {
            if (ChartData.NeedToFilter(start, end))
            {
                _interaction.Raise(ChartData.GetFilter());
            }
        }

        /// <summary>
        /// The time range is tried first, and the Y range is checked only when the time range needs
        /// no filtering, so at most one filter is raised per call.
        /// </summary>
        public void CallFilter(DateTime start, DateTime end, double startY, double endY)
        {
            if (ChartData.NeedToFilter(start, end))
            {
                _interaction.Raise(ChartData.GetFilter());
                return;
            }

            if (ChartData.NeedToFilter(startY, endY))
            {
                _interaction.Raise(ChartData.GetFilter());
                return;
            }
        }

        /// <summary>
        /// Stops live updates and resets the guard, so the next ViewAppeared fetches history and
        /// subscribes again.
        /// </summary>
        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            _managment.OnChannelsUpdated -= UpdateChannels;
            _isSubscribe = false;
        }

        /// <summary>
        /// Goes to the main screen through navigation rather than closing this view model.
        /// </summary>
        public IMvxCommand BackCommand => _backCommand ?? (_backCommand = new MvxRelayCommand(() => {
            _customNavigation.NavigateToMain();
        }, TimeSpan.FromSeconds(1)));
    }
}
