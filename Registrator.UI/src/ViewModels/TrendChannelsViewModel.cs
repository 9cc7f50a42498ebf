/*
 * Drives a chart screen that shows trend data for the channels of the currently selected group,
 * along with a list of those channels. On the first appearance it loads the channel list, then
 * fetches data from ChartData.GetStartActual() up to now, passes it to ChartDataModel and raises
 * Interaction with the result. Only after that does it subscribe to OnChannelsUpdated for live
 * points. ViewDisappearing unsubscribes and clears _isSubscribe, so the next appearance repeats
 * the full load. Dialogs opened here pass this instance as their closer, and Close dispatches
 * their results by type: group change, date range, Y-axis limits or the "not_module" answer. All
 * GetData calls share one CancellationTokenSource, and each new load cancels the previous one.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Registrator.Core;
using Registrator.Core.Models;
using Registrator.Core.Models.LowLevelModels;
using Registrator.Core.Models.Managment;
using Registrator.DAL.Db.Manager;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;

namespace Registrator.UI.ViewModels
{
    /// <summary>
    /// Acts as IRecyclerItem through OnClick, which list rows call with a channel number, and as
    /// IDialogClose through Close, which every dialog opened here reports back to.
    /// </summary>
    public class TrendChannelsViewModel : MvxViewModel, IRecyclerItem, IDialogClose
    {
        private readonly ICustomNavigation _navigationService;

        /// <summary>
        /// Carries the chart update payloads to the view. It is raised after each initial, archive,
        /// group or axis load, after each range filter, and on live ticks only while the chart is
        /// in Live state.
        /// </summary>
        private readonly MvxInteraction<MultiNewCharDataInteraction> _interaction = new MvxInteraction<MultiNewCharDataInteraction>();
        public IMvxInteraction<MultiNewCharDataInteraction> Interaction => _interaction;

        /// <summary>
        /// Always raised with true, once after LoadChannels and once after each live channel
        /// update, so the view refreshes its channel list.
        /// </summary>
        private readonly MvxInteraction<bool> _updateAdapterInteraction = new MvxInteraction<bool>();
        public IMvxInteraction<bool> UpdateAdapterInteraction => _updateAdapterInteraction;

        private readonly MvxInteraction<bool> _callInteraction = new MvxInteraction<bool>();
        public IMvxInteraction<bool> CallInteraction => _callInteraction;

        /// <summary>
        /// Used by PlayCommand. When no start is stored and the oldest point is a day or more
        /// before now, the range is cut to the last day ending at the newest point.
        /// </summary>
        public readonly TimeSpan WINDOW = TimeSpan.FromDays(1);
        private IManagmentFacade _managment;
        private readonly IGroupManager _groupManager;

        public readonly TimeSpan MINIMUM_RANGE = TimeSpan.FromSeconds(60);

        private List<ChannelModel> _channels;
        public List<ChannelModel> Channels
        {
            get { return _channels; }
            set
            {
                // Equals on a List compares references. GroupingChannel's editable branch clears
                // and refills the same list in place, so no notification comes from here in that
                // case. Its non-editable branch assigns a new list, which does raise
                // notifications.
                if (Equals(_channels, value)) return;
                _channels = value;
                RaisePropertyChanged(() => OpenChannelCommand);
                RaisePropertyChanged(() => Channels);
            }
        }

        public TrendChannelsViewModel(ICustomNavigation navigationService, IManagmentFacade managment, IGroupManager groupManager)
        {
            _navigationService = navigationService;
            _managment = managment;
            _groupManager = groupManager;

            // Created before ChartData so that GroupingChannel's Clear and GetHexColorByNumber
            // always have a list to work on.
            Channels = new List<ChannelModel>();

            // Built from the actual group's channel numbers and the persisted graph settings (Y
            // limits and start ticks), so _groupManager.ActualGroup must already be set when this
            // view model is constructed.
            ChartData = new ChartDataModel(_groupManager.ActualGroup.ChannelNumbers, _managment.GetGraphSettings());
        }

        private ChartDataModel _chartData;
        public ChartDataModel ChartData
        {
            get { return _chartData; }
            set
            {
                if (Equals(_chartData, value)) return;
                _chartData = value;
                RaisePropertyChanged(() => OpenFilterCommand);
                RaisePropertyChanged(() => PlayCommand);
                RaisePropertyChanged(() => SetMaxMinYCommand);
                RaisePropertyChanged(() => PauseCommand);
                RaisePropertyChanged(() => ChartData);
            }
        }

        /// <summary>
        /// Only resets the loading flag and copies the group name. All data loading waits for
        /// ViewAppeared.
        /// </summary>
        public override async Task Initialize()
        {
            IsLoadingData = false;
            ActualGroupName = _groupManager.ActualGroup.Name;
        }

        public override async void ViewAppeared()
        {
            base.ViewAppeared();

            // The flag stops a second subscription to OnChannelsUpdated and a repeated full load
            // while the view stays subscribed. ViewDisappearing and the error path below reset it.
            if (!_isSubscribe)
            {
                _isSubscribe = true;
                IsLoadingData = true;
                ChartLoadProgress = 0;

                // Channels is filled before the chart interaction is raised, so
                // GetHexColorByNumber can resolve colors by the time the chart draws.
                await LoadChannels();

                // Cancels any load still in flight before a new token is created for this request.
                _tokenSource?.Cancel();
                _tokenSource = new CancellationTokenSource();
                // A Progress<int> created here posts its reports to the context it was created on,
                // and each report is copied into ChartLoadProgress for the progress indicator.
                var dataResult = await _managment.GetData(new Progress<int>(progress =>
                {
                    ChartLoadProgress = progress;
                }),
                _groupManager.ActualGroup.ChannelNumbers.Select(x => (byte)x).ToList(),
                ChartData.GetStartActual(),
                DateTime.Now,
                _tokenSource.Token);

                // On error the loading indicator is cleared and _isSubscribe is reset, so the next
                // appearance retries the load and attaches live updates.
                if (dataResult.IsError)
                {
                    var error = dataResult.ErrorCode;
                    IsLoadingData = false;
                    _isSubscribe = false;
                    return;
                }

                var channelsData = dataResult.Data;

                var interaction = await ChartData.LoadActualData(channelsData);

                _interaction.Raise(interaction);

                // Subscribed only after the history is in ChartData, so live points are added on
                // top of the loaded data.
                _managment.OnChannelsUpdated += UpdateChannels;
                IsLoadingData = false;
            }
        }



        /// <summary>
        /// Cancels a pending GetData. The event subscription itself is removed in ViewDisappearing.
        /// </summary>
        public override void ViewDisappeared()
        {
            _tokenSource?.Cancel();
            base.ViewDisappeared();
        }

        /// <summary>
        /// Holds every channel from GetChannels, not filtered by the actual group.
        /// </summary>
        private IEnumerable<Channel> _blChannels;

        public IEnumerable<Channel> BLChannels
        {
            get => _blChannels;
            private set
            {
                if (Equals(_blChannels, value)) return;
                _blChannels = value;
                RaisePropertyChanged(() => BLChannels);
            }
        }

        /// <summary>
        /// Runs both queries on the thread pool. If either one fails, Channels is not regrouped,
        /// but the adapter refresh is still raised.
        /// </summary>
        private async Task LoadChannels()
        {
            var (channelsResult, emptyChannelsResult) = await Task.Run(() =>
            {
                var channelsResult = _managment.GetChannels();
                var emptyChannelsResult = _managment.GetEmptyNumbers();

                return (channelsResult, emptyChannelsResult);
            });

            if (!channelsResult.IsError && !emptyChannelsResult.IsError)
            {
                BLChannels = channelsResult.Data;
                GroupingChannel(channelsResult.Data.ToList(), emptyChannelsResult.Data.ToList());
            }

            _updateAdapterInteraction.Raise(true);
        }

        /// <summary>
        /// Builds the list in one of two modes. For a non-editable group it uses every channel,
        /// placed into fixed slots numbered 1 to 32, so each Channel.Number must be in that range
        /// for the indexing to work. For an editable group it keeps only the group's channels, in
        /// the order the source list gives.
        /// </summary>
        private void GroupingChannel(List<Channel> channels, List<int> emptyChannels)
        {
            Channels.Clear();

            // Evaluated lazily, and only enumerated in the editable branch.
            var filteredChannels = channels.Where(x => _groupManager.ActualGroup.ChannelNumbers.Any(y => x.Number == y));

            if (!_groupManager.ActualGroup.IsEditable)
            {
                var temp = new List<ChannelModel>();

                for (int i = 1; i <= 32; i++)
                    temp.Add(new ChannelModel(i, this));

                foreach (var item in channels)
                    temp[item.Number - 1].Update(item);

                // Removes trailing slots whose Id is still 0. Example: channels 1, 2 and 5 exist,
                // so slots 6 to 32 are dropped, while empty slots 3 and 4 stay because they sit
                // before a used slot.
                for (int i = temp.Count - 1; i >= 0 && temp[i].Id == 0; i--)
                    temp.RemoveAt(i);

                // Adds one empty slot with the next number (6 in the example above) as a place to
                // create a new channel, unless all 32 slots are in use.
                if (temp.Count < 32)
                    temp.Add(new ChannelModel(temp.Count + 1, this));

                Channels = new List<ChannelModel>(temp);
            }
            else
            {
                foreach (var channel in filteredChannels)
                {
                    Channels.Add(new ChannelModel(channel.Number, this));
                    Channels.Last().Update(channel);
                }
            }
        }

        /// <summary>
        /// Updates the models that match a fresh channel by Number. Models with no match keep their
        /// old values. Live points always go to ChartData, but the view receives the result only in
        /// Live state, so a paused chart is not redrawn.
        /// </summary>
        private void UpdateChannels(object sender, IEnumerable<Channel> freshChannels)
        {
            foreach (var item in Channels)
            {
                var channel = freshChannels.FirstOrDefault(x => x.Number == item.Number);

                if (channel is null) continue;

                item.Update(channel);
            }

            var interaction = ChartData.AddLiveData(freshChannels);

            if (ChartData.DataState == ChartDataModel.State.Live)
            {
                _interaction.Raise(interaction);
            }

            _updateAdapterInteraction.Raise(true);
        }



        public string GetHexColorByNumber(byte number)
        {
            // Falls back to black when the number is not among the listed channels.
            return Channels.FirstOrDefault(x => x.Number == number)?.Color ?? "#000000";
        }

        IMvxCommand _openFilterCommand;
        public IMvxCommand OpenFilterCommand
        {
            get
            {
                // Each command is created once, on first access, and then reused.
                _openFilterCommand = _openFilterCommand ?? new MvxRelayCommand(() =>
                {
                    // The dialog gets the current archive range. Its DialogDateTimeFilterModel
                    // result comes back through Close.
                    _navigationService.Navigate<DialogDateTimeFilterViewModel, DialogDateTimeFilterModel>
                    (new DialogDateTimeFilterModel(ChartData.ArchiveBeginDate, ChartData.ArchiveEndDate, DateTimeFilterType.DateTime, this, DataTimeConf.DAYS));
                }, TimeSpan.FromSeconds(1));
                return _openFilterCommand;
            }
        }

        IMvxCommand _selectGroupCommand;
        public IMvxCommand SelectGroupCommand
        {
            get
            {
                _selectGroupCommand = _selectGroupCommand ?? new MvxRelayCommand(() =>
                {
                    // The groups dialog reports back through Close with an int. That branch reads
                    // the new group from _groupManager, not from the int value.
                    _navigationService.Navigate<DialogGroupsViewModel, IDialogClose>(this);
                }, TimeSpan.FromSeconds(1));
                return _selectGroupCommand;
            }
        }

        private string _actualGroupName;

        public string ActualGroupName
        {
            get { return _actualGroupName; }
            set
            {
                if (string.Equals(_actualGroupName, value)) return;

                _actualGroupName = value;
                RaisePropertyChanged(() => ActualGroupName);
            }
        }

        MvxRelayCommand _playCommand;
        public IMvxCommand PlayCommand
        {
            get
            {
                _playCommand = _playCommand ?? new MvxRelayCommand(() =>
                {
                    // Does nothing when already Live. Otherwise PlayStop switches the state, and
                    // the filter range is reset around the data.
                    if (ChartData.DataState == ChartDataModel.State.Live)
                        return;

                    ChartData.PlayStop();

                    var settings = _managment.GetGraphSettings();

                    // settings.Start holds ticks, and 0 means no start is stored, in which case
                    // the earliest loaded point is used.
                    DateTime start = settings.Start > 0 ? new DateTime(settings.Start) : GetFirstDate(ChartData.Data);

                    var end = GetLastDate(ChartData.Data);

                    // Example: no stored start, earliest point three days ago, newest point at
                    // 10:00 today. The else branch then sets 10:00 yesterday to 10:00 today. A
                    // stored start always keeps the full range up to end.
                    if (settings.Start > 0 || DateTime.Now - start < WINDOW)
                    {
                        ChartData.FilterBeginDate = start;
                        ChartData.FilterEndDate = end;
                    }
                    else
                    {
                        ChartData.FilterBeginDate = end.AddHours(-WINDOW.TotalHours);
                        ChartData.FilterEndDate = end;
                    }

                    var interaction = ChartData.GetActualByLive();
                    _interaction.Raise(interaction);
                }, TimeSpan.FromSeconds(1));
                return _playCommand;
            }
        }

        IMvxCommand _setMaxMinYCommand;
        public IMvxCommand SetMaxMinYCommand
        {
            get
            {
                _setMaxMinYCommand = _setMaxMinYCommand ?? new MvxRelayCommand(() =>
                {
                    // Passes the current limits. The DialogAxisYFilterModel result comes back
                    // through Close.
                    _navigationService.Navigate<DialogAxisYFilterViewModel, DialogAxisYFilterModel>(new DialogAxisYFilterModel(ChartData.IsMaxMinYSetted, ChartData.MinY, ChartData.MaxY, this));
                }, TimeSpan.FromSeconds(1));
                return _setMaxMinYCommand;
            }
        }

        MvxRelayCommand _pauseCommand;
        public IMvxCommand PauseCommand
        {
            get
            {
                _pauseCommand = _pauseCommand ?? new MvxRelayCommand(() =>
                {
                    // PlayStop is called from both Play and Pause. Each command's state check
                    // keeps it from acting in the wrong state.
                    if (ChartData.DataState != ChartDataModel.State.Live)
                        return;

                    ChartData.PlayStop();
                }, TimeSpan.FromSeconds(1));
                return _pauseCommand;
            }
        }

        int _chartLoadProgress;
        public int ChartLoadProgress
        {
            get => _chartLoadProgress;
            set
            {
                if (_chartLoadProgress == value)
                    return;

                _chartLoadProgress = value;
                RaisePropertyChanged(() => ChartLoadProgress);
            }
        }

        bool _isLoadingData;
        public bool IsLoadingData
        {
            get => _isLoadingData;
            set
            {
                if (_isLoadingData == value)
                {
                    return;
                }

                _isLoadingData = value;
                RaisePropertyChanged(() => IsLoadingData);
            }
        }

        MvxRelayCommand _openChannelCommand;
        public IMvxCommand OpenChannelCommand
        {
            get
            {
                _openChannelCommand = _openChannelCommand ?? new MvxRelayCommand((arg) =>
                {
                    // arg must be a boxed int channel number, because the cast is unboxing.
                    var channel = Channels.FirstOrDefault(x => x.Number == (int)arg);

                    // A slot with Id 0 has no channel yet, so creation is offered once
                    // CheckForCanCreateChannel passes. Any other match opens the existing channel
                    // by its Id.
                    if (channel?.Id == 0)
                    {
                        var canCreate = CheckForCanCreateChannel();

                        if (canCreate)
                        {
                            // The new channel gets default alarm settings, Id 0 and the clicked
                            // slot's number, and the editor is told to return to MainPage.
                            var pms = new KeyValuePair<BackChannelNavigation, Channel>
                                (BackChannelNavigation.MainPage,
                                new Channel(AlarmWarningSettings.CreateDefault())
                                { Id = 0, Number = (int)arg });

                            _navigationService.Navigate<ChannelEditViewModel, KeyValuePair<BackChannelNavigation, Channel>>(pms);
                        }
                    }
                    else
                        _navigationService.Navigate<ChannelViewModel, int>(channel.Id);
                }, TimeSpan.FromSeconds(2));
                return _openChannelCommand;
            }
        }

        public void OnClick(object arg)
        {
            OpenChannelCommand.Execute(arg);
        }

        public DateTime GetFirstDate(Dictionary<byte, List<ChannelData>> channels)
        {
            // Compares only the first element of each channel's list and returns the DateTime of
            // the one with the smallest X. An empty dictionary, or all-empty lists, gives
            // DateTime.Now.
            return channels.
               Select(x => x.Value.FirstOrDefault()).
               Where(it => it != null).
               OrderBy(x => x.X).
               FirstOrDefault()?.DateTime ?? DateTime.Now;
        }

        public int MaxCounts(Dictionary<byte, List<ChannelData>> channels)
        {
            // Returns the length of the longest list, or 0 when the dictionary is empty.
            var arrays = channels.Select(x => x.Value.Count);

            if (arrays.Any())
                return arrays.Max();

            return 0;
        }
        public DateTime GetLastDate(Dictionary<byte, List<ChannelData>> channels)
        {
            // Mirrors GetFirstDate, using each list's last element and the largest X, with
            // DateTime.Now as the fallback.
            return channels.
               Select(x => x.Value.LastOrDefault()).
               Where(it => it != null).
               OrderByDescending(x => x.X).
               FirstOrDefault()?.DateTime ?? DateTime.Now;
        }

        /// <summary>
        /// Changes the chart data to fit a new group without reloading channels that are already
        /// loaded. Example: data keys {1,2,3} and group {2,3,4} give duplicates {2,3}, needToLoad
        /// {4} and needToDelete {1}.
        /// </summary>
        private async Task LoadDeltaForGroup()
        {
            var channelsInData = ChartData.Data.Keys.ToList();
            var channelsInGroup = _groupManager.ActualGroup.ChannelNumbers.Select(x => (byte)x).ToList();

            var duplicates = channelsInData.Intersect(channelsInGroup).ToList();
            var needToLoad = channelsInGroup.Except(duplicates).ToList();
            var needToDelete = channelsInData.Except(channelsInGroup).ToList();

            if (!_tokenSource.IsCancellationRequested)
            {
                _tokenSource.Cancel();
            }
            _tokenSource = new CancellationTokenSource();

            // Removal happens before the fetch and is kept even if the fetch fails, so the chart
            // never holds channels outside the group.
            foreach (var item in needToDelete)
            {
                ChartData.Data.Remove(item);
            }

            if (needToLoad.Count == 0)
                return;

            // Loads only the missing channels, over the current filter range, so they line up with
            // the channels already shown.
            var task = await _managment.GetData(new Progress<int>(progress =>
            {
                ChartLoadProgress = progress;
            }),
               needToLoad,
               ChartData.FilterBeginDate,
               ChartData.FilterEndDate,
               _tokenSource.Token
              );

            if (task.IsError)
            {
                var err = task.ErrorCode;
                return;
            }

            foreach (var item in task.Data)
            {
                ChartData.Data.Add(item.Key, item.Value.Data);
            }
        }

        /// <summary>
        /// Returns true only when at least one input device exists and at least one device has a
        /// free parameter. The two failure cases open a question with key "not_module", whose
        /// answer returns to Close. A failed device query shows an error message instead.
        /// </summary>
        private bool CheckForCanCreateChannel()
        {
            var devicesResult = _managment.GetDevices(DeviceFilter.Input);
            if (devicesResult.IsError)
            {
                _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel(devicesResult.Error.Code));
                return false;
            }

            var devices = devicesResult.Data.ToList();
            if (devices.Count == 0)
            {
                _navigationService.Navigate<QuestionDialogViewModel, QuestionDialogModel>(new QuestionDialogModel("not_module", "Отсутствуют модули ввода. Добавить модуль?", this));
                return false;
            }

            var founded = false;

            // Every device is queried, and a single device with free parameters is enough.
            foreach (var device in devices)
            {
                var free = _managment.GetEmptyParametersByDevice(device.Id).ToList();

                if (free.Count != 0)
                {
                    founded = true;
                }
            }

            if (founded == false)
            {
                _navigationService.Navigate<QuestionDialogViewModel, QuestionDialogModel>(new QuestionDialogModel("not_module", "Отсутствуют модули ввода с доступными параметрами. Добавить новый модуль?", this));
                return false;
            }

            return true;
        }

        public async void Close(object result)
        {
            if (result is KeyValuePair<string, bool>)
            {
                var res = (KeyValuePair<string, bool>)result;

                // A "yes" to the missing-module question opens the input module editor with id -1,
                // returning to MainPage.
                if (res.Key == "not_module" && res.Value)
                {
                    await _navigationService.Navigate<ModuleInputEditViewModel, ModuleEditModel>(
                                    new ModuleEditModel(BackModuleNavigation.MainPage, -1));
                    return;
                }
            }

            if (result is int)
            {
                // The steps must run in this order: regroup the channels, update the name and
                // group list in ChartData, remove or load the channel data, then build the filter
                // for the new group.
                IsLoadingData = true;
                ChartLoadProgress = 0;
                await LoadChannels();
                ActualGroupName = _groupManager.ActualGroup.Name;
                ChartData.SetGroupList(_groupManager.ActualGroup.ChannelNumbers);
                await LoadDeltaForGroup();
                var interaction = ChartData.GetFilterAfterChangeGroup();
                _interaction.Raise(interaction);
                IsLoadingData = false;
                return;
            }

            if (result is DialogDateTimeFilterModel model)
            {
                IsLoadingData = true;
                ChartLoadProgress = 0;
                // The new range is written to ChartData before the fetch, so it is already in
                // place when the error path returns.
                ChartData.Start = model.StartDateTime.Ticks;
                ChartData.FilterBeginDate = model.StartDateTime;
                ChartData.FilterEndDate = model.FinishDateTime;
                ChartData.ArchiveBeginDate = ChartData.FilterBeginDate;
                ChartData.ArchiveEndDate = ChartData.FilterEndDate;

                if (!_tokenSource.IsCancellationRequested)
                {
                    _tokenSource.Cancel();
                }
                _tokenSource = new CancellationTokenSource();

                var dataResult = await _managment.GetData(new Progress<int>(progress =>
                {
                    ChartLoadProgress = progress;
                }),
               _groupManager.ActualGroup.ChannelNumbers.Select(x => (byte)x).ToList(),
               ChartData.FilterBeginDate,
               ChartData.FilterEndDate,
               _tokenSource.Token);

                // On error IsLoadingData is cleared and the new start is not persisted to
                // settings.
                if (dataResult.IsError)
                {
                    var error = dataResult.ErrorCode;
                    IsLoadingData = false;
                    return;
                }

                var setting = _managment.GetGraphSettings();
                // Keeps the stored Y settings and replaces only the start. A later PlayCommand
                // then sees Start > 0 and keeps this start.
                _managment.SetGraphSettings(new GraphSettings(setting.IsMaxMinYSetted, setting.MinY, setting.MaxY, model.StartDateTime.Ticks));

                var channelsData = dataResult.Data;

                var interaction = await ChartData.LoadArchiveData(channelsData);

                _interaction.Raise(interaction);
                IsLoadingData = false;
                return;
            }

            if (result is DialogAxisYFilterModel model1)
            {
                if (!model1.IsEnabled)
                {
                    // Turning limits off persists the range 0 to 100 with the current filter start
                    // and does no reload.
                    ChartData.IsMaxMinYSetted = false;
                    _managment.SetGraphSettings(new GraphSettings(false, 0, 100, ChartData.FilterBeginDate.Ticks));
                    return;
                }
                else
                {
                    IsLoadingData = true;
                    ChartData.IsMaxMinYSetted = model1.IsEnabled;
                    ChartData.MaxY = model1.MaxY;
                    ChartData.MinY = model1.MinY;
                    // Turning limits on persists them with ChartData.Start, then reloads the data
                    // so the chart uses the new axis.
                    _managment.SetGraphSettings(new GraphSettings(model1.IsEnabled, model1.MinY, model1.MaxY, ChartData.Start));
                    var interaction = await ChartData.ReloadData();
                    _interaction.Raise(interaction);
                    IsLoadingData = false;
                }
            }


        }


        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            // Unsubscribes and resets the flag so the next ViewAppeared subscribes exactly once
            // again after a fresh load.
            _managment.OnChannelsUpdated -= UpdateChannels;
            _isSubscribe = false;
        }

        bool _isSubscribe = false;
        /// <summary>
        /// Stays null until the first ViewAppeared. The group and date branches of Close read
        /// IsCancellationRequested on it, so they depend on that call having happened.
        /// </summary>
        CancellationTokenSource _tokenSource = null;

        public void CallFilter(DateTime start, DateTime end)
        {
            // Raises a filter only when ChartData reports that the requested range needs
            // filtering.
            if (ChartData.NeedToFilter(start, end))
                _interaction.Raise(ChartData.GetFilter());
        }
        public void CallFilter(double start, double end)
        {
            if (ChartData.NeedToFilter(start, end))
                _interaction.Raise(ChartData.GetFilter());
        }

        public void CallFilter(DateTime start, DateTime end, double startY, double endY)
        {
            // The X range is checked first. The Y range is checked only when X needs no filtering,
            // so at most one interaction is raised per call.
            if (ChartData.NeedToFilter(start, end))
            {
                _interaction.Raise(ChartData.GetFilter());
                return;
            }

            if (ChartData.NeedToFilter(startY, endY))
                _interaction.Raise(ChartData.GetFilter());
        }
    }
}
