/*
 * Holds the chart state for one channel: an actual data set that grows with live points, an
 * archive data set, and the time and value windows used to thin them for drawing. Load methods
 * fill one set, reset the windows and switch DataState, which decides which set Data returns.
 * AddLiveData then appends points to the actual set. Each public call returns a
 * NewChartDataInteraction built from a thinned point list, either from Filter (the current filter
 * window) or ReloadFilter (the full extent of the data). The NeedToFilter overloads widen the
 * filter window and report whether a viewport change needs a new Filter call.
 */
using Registrator.Core;
using Registrator.Core.Models;
using Registrator.DAL.Db.Manager;
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.ViewModels;
using Jalmenex.Base.Graph;
using Microsoft.AppCenter.Crashes;

namespace Registrator.UI.Models
{

    public class ChartOneChannelDataModel : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Number of whole days before today that the actual set keeps; _startActualDate and
        /// CutActualData both compute the cut-off as today minus DAYS.
        /// </summary>
        public static readonly int DAYS = DataTimeConf.DAYS - 1;

        private bool _isMaxMinYSetted;

        /// <summary>
        /// Every property setter in this class returns early when the value is unchanged, so bound
        /// views are notified only on real changes. IsMaxMinYSetted, MinY and MaxY come from
        /// GraphSettings and are passed on unchanged in LoadActualData and ReloadData.
        /// </summary>
        public bool IsMaxMinYSetted
        {
            get => _isMaxMinYSetted;
            set
            {
                if (_isMaxMinYSetted == value)
                {
                    return;
                }

                _isMaxMinYSetted = value;
                RaisePropertyChanged(() => IsMaxMinYSetted);
            }
        }

        /// <summary>
        /// MaxY is 100 only until the constructor copies the settings value.
        /// </summary>
        private double _maxY = 100;

        public double MaxY
        {
            get => _maxY;
            set
            {
                if (_maxY == value)
                {
                    return;
                }

                _maxY = value;
                RaisePropertyChanged(() => MaxY);
            }
        }

        private double _minY;

        public double MinY
        {
            get => _minY;
            set
            {
                if (_minY == value)
                {
                    return;
                }

                _minY = value;
                RaisePropertyChanged(() => MinY);
            }
        }

        private long _start;

        /// <summary>
        /// Holds DateTime ticks from the settings; it is set only when settings.Start is positive,
        /// otherwise it stays 0.
        /// </summary>
        public long Start
        {
            get => _start;
            set
            {
                if (_start == value)
                {
                    return;
                }

                _start = value;
                RaisePropertyChanged(() => Start);
            }
        }

        /// <summary>
        /// Actual and Live both read _actualData through Data; only Archive reads _archiveData.
        /// </summary>
        public enum State
        {
            Actual,
            Live,
            Archive
        }

        /// <summary>
        /// One filter instance thins points for both data sets.
        /// </summary>
        private IGraphPointFilter _filter;
        private State _state;

        private ChannelChartDataModel _actualData;
        private ChannelChartDataModel _archiveData;

        /// <summary>
        /// Guards the reads of Data inside Filter and ReloadFilter.
        /// </summary>
        private object dataLocker = new object();

        /// <summary>
        /// Oldest day kept in the actual set; CutActualData compares it with a freshly computed
        /// cut-off so that trimming happens only after the calendar day changes.
        /// </summary>
        private DateTime _startActualDate;

        /// <summary>
        /// The setter also notifies Data, PauseVisibility and PlayVisibility, because all three are
        /// computed from the state.
        /// </summary>
        public State DataState
        {
            get => _state;
            private set
            {
                if (_state == value)
                {
                    return;
                }

                _state = value;
                RaisePropertyChanged(() => Data);
                RaisePropertyChanged(() => PauseVisibility);
                RaisePropertyChanged(() => PlayVisibility);
                RaisePropertyChanged(() => DataState);
                RaisePropertyChanged(() => PauseVisibility);
                RaisePropertyChanged(() => PlayVisibility);
            }
        }

        public ChannelChartDataModel Data => DataState == State.Archive ? _archiveData : _actualData;
        public bool PauseVisibility => DataState != State.Live;
        public bool PlayVisibility => DataState == State.Live;

        private DateTime _archiveBeginDate;

        public DateTime ArchiveBeginDate
        {
            get => _archiveBeginDate;
            set
            {
                if (DateTime.Equals(_archiveBeginDate, value))
                {
                    return;
                }

                _archiveBeginDate = value;
                RaisePropertyChanged(() => ArchiveBeginDate);
            }
        }

        private DateTime _archiveEndDate;

        public DateTime ArchiveEndDate
        {
            get => _archiveEndDate;
            set
            {
                if (DateTime.Equals(_archiveEndDate, value))
                {
                    return;
                }

                _archiveEndDate = value;
                RaisePropertyChanged(() => ArchiveEndDate);
            }
        }

        /// <summary>
        /// FilterBeginDate and FilterEndDate are the time window handed to the filter; after
        /// NeedToFilter pads them they are wider than the visible ScaleBeginX..ScaleEndX range.
        /// </summary>
        private DateTime _filterBeginDate;

        public DateTime FilterBeginDate
        {
            get => _filterBeginDate;
            set
            {
                if (DateTime.Equals(_filterBeginDate, value))
                {
                    return;
                }

                _filterBeginDate = value;
                RaisePropertyChanged(() => FilterBeginDate);
            }
        }

        private DateTime _filterEndDate;

        public DateTime FilterEndDate
        {
            get => _filterEndDate;
            set
            {
                if (DateTime.Equals(_filterEndDate, value))
                {
                    return;
                }

                _filterEndDate = value;
                RaisePropertyChanged(() => FilterEndDate);
            }
        }

        /// <summary>
        /// ScaleBeginX and ScaleEndX hold the visible time range in DateTime ticks; NeedToFilter
        /// measures zoom against their span.
        /// </summary>
        private long _scaleBeginX;

        public long ScaleBeginX
        {
            get => _scaleBeginX;
            set
            {
                if (_scaleBeginX == value)
                {
                    return;
                }

                _scaleBeginX = value;
                RaisePropertyChanged(() => ScaleBeginX);
            }
        }

        private long _scaleEndX;

        public long ScaleEndX
        {
            get => _scaleEndX;
            set
            {
                if (_scaleEndX == value)
                {
                    return;
                }

                _scaleEndX = value;
                RaisePropertyChanged(() => ScaleEndX);
            }
        }

        /// <summary>
        /// FilterMinValue and FilterMaxValue are the value window handed to the filter, while
        /// ScaleMinY and ScaleMaxY hold the visible value range that NeedToFilter measures zoom
        /// against.
        /// </summary>
        private double _filterMinValue;

        public double FilterMinValue
        {
            get => _filterMinValue;
            set
            {
                if (_filterMinValue == value)
                {
                    return;
                }

                _filterMinValue = value;
                RaisePropertyChanged(() => FilterMinValue);
            }
        }

        private double _filterMaxValue;

        public double FilterMaxValue
        {
            get => _filterMaxValue;
            set
            {
                if (_filterMaxValue == value)
                {
                    return;
                }

                _filterMaxValue = value;
                RaisePropertyChanged(() => FilterMaxValue);
            }
        }

        private double _scaleMinY;

        public double ScaleMinY
        {
            get => _scaleMinY;
            set
            {
                if (_scaleMinY == value)
                {
                    return;
                }

                _scaleMinY = value;
                RaisePropertyChanged(() => ScaleMinY);
            }
        }

        private double _scaleMaxY;

        public double ScaleMaxY
        {
            get => _scaleMaxY;
            set
            {
                if (_scaleMaxY == value)
                {
                    return;
                }

                _scaleMaxY = value;
                RaisePropertyChanged(() => ScaleMaxY);
            }
        }

        private string _dateRange;

        public string DateRange
        {
            get => _dateRange;
            set
            {
                if (string.Equals(_dateRange, value, StringComparison.Ordinal))
                {
                    return;
                }

                _dateRange = value;
                RaisePropertyChanged(() => DateRange);
            }
        }

        /// <summary>
        /// Counts live points added since the last load. NeedFilterLiveData turns true at 100 and
        /// stays true until LoadActualData or LoadArchiveData resets the count to 0.
        /// </summary>
        private int _ticks;
        private readonly Channel _channel;

        public bool NeedFilterLiveData => _ticks >= 100;

        public ChartOneChannelDataModel(Channel channel, GraphSettings settings)
        {
            _filter = new GraphPointFilter(5, 960, 600, 480);
            _actualData = new ChannelChartDataModel();
            _archiveData = new ChannelChartDataModel();
            this._channel = channel;
            // The state field already defaults to Actual, so this assignment hits the setter's
            // early return and raises no notifications.
            DataState = State.Actual;
            _ticks = 0;
            _startActualDate = DateTime.Today.AddDays(-DAYS);
            DateRange = "";

            IsMaxMinYSetted = settings.IsMaxMinYSetted;
            MaxY = settings.MaxY;
            MinY = settings.MinY;
            // A positive settings.Start is read as DateTime ticks and becomes both window starts.
            // Otherwise both start at midnight of the current day. The archive end is always set
            // to now.
            if (settings.Start > 0)
            {
                var start = new DateTime(settings.Start);
                FilterBeginDate = start;
                ArchiveBeginDate = start;
                Start = settings.Start;
            }
            else
            {
                var now = DateTime.Now.Date;
                FilterBeginDate = now;
                ArchiveBeginDate = now;
            }

            ArchiveEndDate = DateTime.Now;
        }

        /// <summary>
        /// Live goes back to Actual, and both Actual and Archive go to Live. Pressing play from the
        /// archive therefore also switches Data to the actual set.
        /// </summary>
        public void PlayStop()
        {
            if (DataState == State.Archive || DataState == State.Actual)
            {
                DataState = State.Live;
            }
            else
            {
                DataState = State.Actual;
            }
        }

        public DateTime GetStartActual()
        {
            return _startActualDate;
        }

        /// <summary>
        /// Trims first, so a day change drops old points before the new one is appended. While
        /// fewer than 100 points have been added since the last load, only the new point and its
        /// config are returned. From the 100th call on, each call returns the whole filtered set.
        /// Example: after a load, calls 1 to 99 return single points; call 100 and every later one
        /// return Filter().
        /// </summary>
        public NewChartDataInteraction AddLiveData(Channel freshChannel)
        {
            try
            {
                _ticks++;
                CutActualData();
                _actualData.Add(freshChannel);
                if (NeedFilterLiveData)
                {
                    return new NewChartDataInteraction(_channel, Filter(), Data.Config, Start);
                }
                else
                {
                    return new NewChartDataInteraction(_channel, new ChannelData(freshChannel),
                        new ConfigData(freshChannel), Start);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The filter end moves to now, but the filter begin keeps whatever the constructor or an
        /// earlier NeedToFilter left. The scale range copies the filter window. The value window is
        /// taken from the data's min and max Y only when there is data; otherwise the previous
        /// values stay. Data is copied into the existing lists after Clear.
        /// </summary>
        public NewChartDataInteraction LoadActualData(List<ChannelData> channel, List<ConfigData> config)
        {
            _startActualDate = DateTime.Today.AddDays(-DAYS);
            FilterEndDate = DateTime.Now;
            ScaleBeginX = FilterBeginDate.Ticks;
            ScaleEndX = FilterEndDate.Ticks;
            if (channel.Any())
            {
                FilterMinValue = channel.Min(it => it.Y);
                FilterMaxValue = channel.Max(it => it.Y);
            }
            ScaleMinY = FilterMinValue;
            ScaleMaxY = FilterMaxValue;

            _ticks = 0;

            _actualData.Clear();
            foreach (var data in channel)
            {
                _actualData.Channel.Add(data);
            }

            foreach (var data in config)
            {
                _actualData.Config.Add(data);
            }

            // DataState must be Live before ReloadFilter and Data.Config run, because both read
            // Data, which follows the state.
            DataState = State.Live;
            return new NewChartDataInteraction(_channel, ReloadFilter(), Data.Config, false, IsMaxMinYSetted, MinY, MaxY, Start);
        }

        /// <summary>
        /// The filter window is taken from the archive dates. With an empty channel list,
        /// FilterMinValue stays double.MaxValue and FilterMaxValue stays double.MinValue, and the
        /// scale copies them.
        /// </summary>
        public NewChartDataInteraction LoadArchiveData(List<ChannelData> channel, List<ConfigData> config)
        {
            FilterBeginDate = ArchiveBeginDate;
            FilterEndDate = ArchiveEndDate;
            ScaleBeginX = FilterBeginDate.Ticks;
            ScaleEndX = FilterEndDate.Ticks;
            FilterMinValue = double.MaxValue;
            FilterMaxValue = double.MinValue;
            if (channel.Any())
            {
                FilterMinValue = channel.Min(it => it.Y);
                FilterMaxValue = channel.Max(it => it.Y);
            }
            ScaleMinY = FilterMinValue;
            ScaleMaxY = FilterMaxValue;

            _ticks = 0;

            _archiveData.Clear();
            foreach (var data in channel)
            {
                _archiveData.Channel.Add(data);
            }

            foreach (var data in config)
            {
                _archiveData.Config.Add(data);
            }

            // Switching to Archive before ReloadFilter makes Data return the archive set that was
            // just filled.
            DataState = State.Archive;
            return new NewChartDataInteraction(_channel, ReloadFilter(), Data.Config, FilterBeginDate,
                FilterEndDate);
        }

        /// <summary>
        /// Rebuilds the point list from the full extent of the current Data without touching any
        /// window. The archive form carries the filter dates; the other form carries Start.
        /// </summary>
        public NewChartDataInteraction ReloadData()
        {

            if (DataState == State.Archive)
            {
                return new NewChartDataInteraction(_channel, ReloadFilter(), Data.Config, FilterBeginDate, FilterEndDate,
                    IsMaxMinYSetted, MinY, MaxY);
            }
            else
            {
                return new NewChartDataInteraction(_channel, ReloadFilter(), Data.Config, false, IsMaxMinYSetted, MinY, MaxY, Start);
            }

        }

        /// <summary>
        /// Both this and GetFilter thin the current Data with the current filter window, for
        /// example after NeedToFilter has returned true.
        /// </summary>
        public NewChartDataInteraction GetActualByLive()
        {
            return new NewChartDataInteraction(_channel, Filter(), Data.Config, Start);
        }

        public NewChartDataInteraction GetFilter()
        {
            return new NewChartDataInteraction(_channel, Filter(), Data.Config, true, Start);
        }

        /// <summary>
        /// Returns the actual set's list itself, not a copy. CutData replaces that list with a new
        /// one, so a reference held across a day change stops seeing added points.
        /// </summary>
        public List<ChannelData> GetChannelForCalc()
        {
            return _actualData.Channel;
        }

        /// <summary>
        /// Trims at most once per calendar day: on the same day the new cut-off equals
        /// _startActualDate and nothing happens. After midnight it is later, so entries at or
        /// before it are dropped and it is recorded.
        /// </summary>
        private void CutActualData()
        {
            var newStartActualDate = DateTime.Today.AddDays(-DAYS);
            if (_startActualDate < newStartActualDate)
            {
                _actualData.CutData(newStartActualDate);
                _startActualDate = newStartActualDate;
            }
        }

        /// <summary>
        /// zoom is the relative change of the new span against the current scale span. Example: a
        /// scale span of 100 ticks and a new span of 60 give |0.6 - 1| = 0.4 &gt; 0.3, so a
        /// refilter is needed. Leaving the filter window also triggers it. The filter window then
        /// becomes the new range padded by 30% of its span on each side: 1000..2000 gives a delta
        /// of 300 and a window of 700..2300. The scale is set to the exact range. Returning false
        /// leaves all state untouched.
        /// </summary>
        public bool NeedToFilter(DateTime newBegin, DateTime newEnd)
        {
            var zoom = Math.Abs((double)(newEnd.Ticks - newBegin.Ticks) / (ScaleEndX - ScaleBeginX) - 1);
            if (newBegin < FilterBeginDate || newEnd > FilterEndDate || zoom > 0.3)
            {
                var delta = (long)((newEnd.Ticks - newBegin.Ticks) * 0.3);
                FilterBeginDate = new DateTime(newBegin.Ticks - delta);
                FilterEndDate = new DateTime(newEnd.Ticks + delta);
                ScaleBeginX = newBegin.Ticks;
                ScaleEndX = newEnd.Ticks;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rules as the time overload, applied to Y. delta is truncated to a whole number: a
        /// span of 10 pads by 3 on each side, and a span below about 3.34 pads by 0.
        /// </summary>
        public bool NeedToFilter(double minValue, double maxValue)
        {
            var zoom = Math.Abs((maxValue - minValue) / (ScaleMaxY - ScaleMinY) - 1);
            if (minValue < FilterMinValue || maxValue > FilterMaxValue || zoom > 0.3)
            {
                var delta = (long)((maxValue - minValue) * 0.3);
                FilterMinValue = minValue - delta;
                FilterMaxValue = maxValue + delta;
                ScaleMinY = minValue;
                ScaleMaxY = maxValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Cuts Data.Channel to the filter window, then thins it within the window and the value
        /// bounds. An empty result is reported through App Center Crashes.TrackError, but the empty
        /// list is still returned. The cast requires every returned point to be a ChannelData.
        /// </summary>
        private List<ChannelData> Filter()
        {
            lock (dataLocker)
            {
                var cutData = CutData(Data.Channel, FilterBeginDate, FilterEndDate);
                IList<IGraphPoint> filtered = _filter.Filter(cutData.ToArray(),
                    FilterBeginDate, FilterEndDate,
                    FilterMinValue, FilterMaxValue);
                if (filtered.Count == 0)
                {
                    Crashes.TrackError(new Exception("cut data count = 0"));
                }
                return filtered.Cast<ChannelData>().ToList();
            }
        }

        /// <summary>
        /// The index search treats the list as ordered by DateTime. The result runs from the first
        /// entry at or after start up to, but not including, the first entry at or after end.
        /// Example: times 1..10 at indexes 0..9 with start 3 and end 7 return indexes 2..5, which
        /// are times 3..6. A missing start or end falls back to the first or last index, and a
        /// non-positive span returns an empty list.
        /// </summary>
        private List<ChannelData> CutData(List<ChannelData> data, DateTime start, DateTime end)
        {
            if (data.Count == 0)
                return new List<ChannelData>();
            var start_index = data.FindIndex(x => x.DateTime >= start);
            if (start_index < 0)
                start_index = 0;

            var end_index = data.FindIndex(x => x.DateTime >= end);
            if (end_index < 0)
                end_index = data.Count - 1;

            var delta = end_index - start_index;

            if (delta <= 0)
                return new List<ChannelData>();

            return data.GetRange(start_index, delta);
        }

        /// <summary>
        /// Thins using the full extent of Data rather than the filter window. The time window runs
        /// from the earliest to the latest channel date and the value window from the minimum to
        /// the maximum Y, and config dates can widen the time window. With no channel data, the
        /// sentinels stay; for example, minY remains double.MaxValue.
        /// </summary>
        private List<ChannelData> ReloadFilter()
        {
            DateTime startDateTime = DateTime.MaxValue;
            DateTime endDateTime = DateTime.MinValue;
            double minY = double.MaxValue;
            double maxY = double.MinValue;

            lock (dataLocker)
            {
                if (Data.Channel.Count != 0)
                {
                    var min = Data.Channel.Min(it => it.DateTime);
                    var max = Data.Channel.Max(it => it.DateTime);
                    if (min < startDateTime)
                    {
                        startDateTime = min;
                    }

                    if (max > endDateTime)
                    {
                        endDateTime = max;
                    }

                    var minV = Data.Channel.Min(it => it.Y);
                    var maxV = Data.Channel.Max(it => it.Y);
                    if (minV < minY)
                    {
                        minY = minV;
                    }

                    if (maxV > maxY)
                    {
                        maxY = maxV;
                    }
                }

                // The locals are named the other way round: min holds the latest config date and
                // max the earliest. So the earliest date can lower the start and the latest can
                // raise the end.
                if (Data.Config.Count != 0)
                {
                    var min = Data.Config.Max(it => it.DateTime);
                    var max = Data.Config.Min(it => it.DateTime);
                    if (max < startDateTime)
                    {
                        startDateTime = max;
                    }

                    if (min > endDateTime)
                    {
                        endDateTime = min;
                    }
                }

                IList<IGraphPoint> filtered =
                    _filter.Filter(Data.Channel.ToArray(), startDateTime, endDateTime, minY, maxY);
                return filtered.Cast<ChannelData>().ToList();
            }
        }

        /// <summary>
        /// Keeps the point list and the config list side by side. Add appends one of each from the
        /// same reading, keeping them one-to-one, while the load methods fill them from separate
        /// lists.
        /// </summary>
        public class ChannelChartDataModel
        {
            public List<ChannelData> Channel { get; private set; }
            public List<ConfigData> Config { get; private set; }

            public ChannelChartDataModel()
            {
                Channel = new List<ChannelData>();
                Config = new List<ConfigData>();
            }

            /// <summary>
            /// Keeps only entries strictly after the date and replaces both lists with new
            /// instances instead of changing the old ones.
            /// </summary>
            public void CutData(DateTime newActualStartDate)
            {
                Channel = Channel.Where(x => x.DateTime > newActualStartDate).ToList();
                Config = Config.Where(x => x.DateTime > newActualStartDate).ToList();
            }

            public void Add(Channel freshChannel)
            {
                Channel.Add(new ChannelData(freshChannel));
                Config.Add(new ConfigData(freshChannel));
            }

            /// <summary>
            /// Empties the existing list objects in place, so references obtained earlier see the
            /// clearing.
            /// </summary>
            public void Clear()
            {
                Channel.Clear();
                Config.Clear();
            }
        }
    }
}
