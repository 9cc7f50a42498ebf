/*
 * Keeps per-channel chart series for a group of channels in two stores: a rolling store of recent
 * readings and a loaded archive range. A three-way state picks which store is shown. The load
 * methods fill a store, set the time window and Y bounds, then run the point filter asynchronously
 * into FilterData. AddLiveData appends one reading per channel and, once 100 calls have passed
 * since the last load, returns fully refiltered series instead of single points. Every result is
 * cut by TagGroup to the channels in ListGroupChannel and wrapped in MultiNewCharDataInteraction,
 * and dataLocker guards the recent store and FilterData, which live updates and refiltering share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using Jalmenex.Base.Graph;
using Registrator.Core;
using Registrator.Core.Models;
using Registrator.DAL.Db;

namespace Registrator.UI.Models
{
    public class ChartDataModel : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Reduces each channel's points for drawing; Filter and ReloadFilter pass it the time
        /// window and the common Y bounds.
        /// </summary>
        private IGraphPointFilter    _filter;
        /// <summary>
        /// Actual and Live both show the recent store and differ only in the play and pause flags;
        /// Archive shows the archive store.
        /// </summary>
        public enum State {Actual, Live, Archive}

        /// <summary>
        /// Number of days before today that the recent store keeps; it sets _startActualDate and
        /// the cut-off in CutActualData.
        /// </summary>
        public static readonly int DAYS = DAL.Db.Manager.DataTimeConf.DAYS - 1;
        
        private State                                             _state;

        /// <summary>
        /// Recent readings by channel number; CutActualData can replace it with a new dictionary,
        /// so it is read again after each cut rather than held.
        /// </summary>
        private Dictionary<byte, List<ChannelData>> _actualData;
        private Dictionary<byte, List<ChannelData>> _archiveData;

        /// <summary>
        /// Only the class sets this; the setter notifies Data and both visibility flags, so
        /// bindings switch stores and buttons on one change.
        /// </summary>
        public State              DataState
        {
            get => _state;
            private set
            {
                if (_state == value) return;
                _state = value;

                RaisePropertyChanged(() => Data);
                RaisePropertyChanged(() => PauseVisibility);
                RaisePropertyChanged(() => PlayVisibility);
                RaisePropertyChanged(() => DataState);
                RaisePropertyChanged(() => PauseVisibility);
                RaisePropertyChanged(() => PlayVisibility);
            }
        }

        /// <summary>
        /// Actual and Live both return the recent store, so only Archive changes which series
        /// Filter and ReloadFilter read.
        /// </summary>
        public Dictionary<byte, List<ChannelData>> Data
        {
            get
            {
                if (DataState != State.Archive)
                {
                    return _actualData;
                }
                return _archiveData;
            }
        }
        

        public bool PauseVisibility => DataState != State.Live;
        public bool PlayVisibility  => DataState == State.Live;

        private bool         _isLoadingData;


        public bool IsLoadingData
        {
            get => _isLoadingData;
            set
            {
                if (_isLoadingData == value) return;
                _isLoadingData = value;
                RaisePropertyChanged(() => IsLoadingData);
            }
        }

        private List<byte> _listGroupChannel;

        public List<byte> ListGroupChannel
        {
            get => _listGroupChannel;
            set
            {
                if (Equals(_listGroupChannel, value)) return;
                _listGroupChannel = value;
                RaisePropertyChanged(() => ListGroupChannel);
            }
        }

        private DateTime _archiveBeginDate;

        public DateTime ArchiveBeginDate
        {
            get => _archiveBeginDate;
            set
            {
                if (_archiveBeginDate.Equals(value)) return;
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
                if (_archiveEndDate.Equals(value)) return;
                _archiveEndDate = value;

                RaisePropertyChanged(() => ArchiveEndDate);
            }
        }

        private DateTime _filterBeginDate;

        public DateTime FilterBeginDate
        {
            get => _filterBeginDate;
            set
            {
                if (_filterBeginDate.Equals(value)) return;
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
                if (_filterEndDate.Equals(value)) return;
                _filterEndDate = value;

                RaisePropertyChanged(() => FilterEndDate);
            }
        }

        private DateTime _startActualDate;


        private long _scaleBeginX;

        /// <summary>
        /// Time-axis span that the view currently shows, in DateTime ticks; NeedToFilter compares a
        /// new span against it.
        /// </summary>
        public long ScaleBeginX
        {
            get => _scaleBeginX;
            set
            {
                if (_scaleBeginX == value) return;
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
                if (_scaleEndX == value) return;
                _scaleEndX = value;

                RaisePropertyChanged(() => ScaleEndX);
            }
        }

        /// <summary>
        /// Y range that the filtered data covers; it can be wider than ScaleMinY..ScaleMaxY by the
        /// margin that NeedToFilter adds.
        /// </summary>
        private double _filterMinValue;

        public double FilterMinValue
        {
            get => _filterMinValue;
            set
            {
                if (_filterMinValue == value) return;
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
                if (_filterMaxValue == value) return;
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
                if (_scaleMinY == value) return;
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
                if (_scaleMaxY == value) return;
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
                if (string.Equals(_dateRange, value, StringComparison.Ordinal)) return;
                _dateRange = value;

                RaisePropertyChanged(() => DateRange);
            }
        }


        /// <summary>
        /// Counts AddLiveData calls since the last load; only the load methods reset it.
        /// </summary>
        private int _ticks;


        private Dictionary<byte, List<ChannelData>> _filterData;

        /// <summary>
        /// Becomes true on the 100th AddLiveData call after a load and stays true until the next
        /// load resets the count.
        /// </summary>
        public bool NeedFilterLiveData => _ticks >= 100;

        /// <summary>
        /// Filtered series by channel; Filter and ReloadFilter clear and refill this same
        /// dictionary instead of replacing it.
        /// </summary>
        public Dictionary<byte, List<ChannelData>> FilterData
        {
            get => _filterData;
            private set
            {
                if (Equals(_filterData, value)) return;
                _filterData = value;
                RaisePropertyChanged(() => FilterData);
            }
        }

        private bool _isMaxMinYSetted;


        public bool IsMaxMinYSetted
        {
            get => _isMaxMinYSetted;
            set
            {
                if (_isMaxMinYSetted == value) return;
                _isMaxMinYSetted = value;
                RaisePropertyChanged(() => IsMaxMinYSetted);
            }
        }

        private double _graphMaxY = 100;


        public double MaxY
        {
            get => _graphMaxY;
            set
            {
                if (_graphMaxY == value) return;
                _graphMaxY = value;
                RaisePropertyChanged(() => MaxY);
            }
        }

        private double _graphMinY;

        public double MinY
        {
            get => _graphMinY;
            set
            {
                if (_graphMinY == value) return;
                _graphMinY = value;
                RaisePropertyChanged(() => MinY);
            }
        }


        private long _start;
        public long Start
        {
            get => _start;
            set
            {
                if (_start == value) return;
                _start = value;
                RaisePropertyChanged(() => Start);
            }
        }
        
        /// <summary>
        /// Guards the recent store and FilterData against a live append running at the same time as
        /// a cut or a refilter.
        /// </summary>
        private readonly object dataLocker = new object();
        public ChartDataModel(List<int> channelList, GraphSettings settings)
        {
            // The filter is built once here and reused for every refilter.
            _filter     = new GraphPointFilter(5, 960, 600, 480);
            _actualData = new Dictionary<byte, List<ChannelData>>();
            _archiveData = new Dictionary<byte, List<ChannelData>>();
            FilterData = new Dictionary<byte, List<ChannelData>>();
            // Channel numbers are cast to byte to match the dictionary keys that TagGroup compares
            // against.
            ListGroupChannel = channelList.Select(x => (byte)x).ToList();
            DataState = State.Actual;

            _ticks = 0;
            // The recent store begins DAYS days before today's midnight; CutActualData moves this
            // start forward as days pass.
            _startActualDate = DateTime.Today.AddDays(-DAYS);
            DateRange        = "";
            IsMaxMinYSetted  = settings.IsMaxMinYSetted;
            MaxY             = settings.MaxY;
            MinY             = settings.MinY;
            
            // A positive settings.Start is read as DateTime ticks and opens both windows at that
            // moment; otherwise both open at today's midnight.
            if (settings.Start > 0)
            {
                var time = new DateTime(settings.Start);
                FilterBeginDate  = time;
                ArchiveBeginDate = time;

                Start = settings.Start;
            }
            else
            {
                var time1 = FilterBeginDate = DateTime.Now.Date;
                ArchiveBeginDate = time1;
            }
            

            FilterEndDate    = DateTime.Now;
            ArchiveEndDate   = DateTime.Now;
        }

        /// <summary>
        /// Toggles the play state: from Archive or Actual it goes to Live, and from Live it goes
        /// back to Actual.
        /// </summary>
        public void PlayStop()
        {
            if (DataState == State.Archive || (DataState == State.Actual))
            {
                DataState = State.Live;
            }
            else
            {
                DataState = State.Actual;
            }
        }

        /// <summary>
        /// Returns the earliest moment the recent store is meant to hold, as last moved by the
        /// constructor, LoadActualData or CutActualData.
        /// </summary>
        public DateTime GetStartActual()
        {
            return _startActualDate;
        }

        /// <summary>
        /// A reading is added only for channels that already have a key in the recent store;
        /// channels missing from freshChannels are skipped for this call.
        /// </summary>
        public MultiNewCharDataInteraction AddLiveData(IEnumerable<Channel> freshChannels)
        {
            _ticks++;
            // Runs before the append, so readings older than the new cut-off are dropped before a
            // new day's first reading is stored.
            CutActualData();

            Dictionary<byte, ChannelData> buff = new Dictionary<byte, ChannelData>();
            lock (dataLocker)
            {
                foreach (var data in _actualData)
                {
                    var data1 = freshChannels.FirstOrDefault(x => x.Number == data.Key);
                    if (data1 == null) continue;

                    // Only _actualData is appended, and the loop walks _actualData in every state,
                    // so live readings are stored even while Archive is shown.
                    data.Value.Add(new ChannelData(data1));
                    if (!buff.ContainsKey(data.Key))
                    {
                        buff.Add(data.Key, new ChannelData(data1));
                    }
                }
            }

            // Before the 100th call since a load, only the newest reading per channel is returned;
            // from that call on, each call refilters the whole shown store.
            if (NeedFilterLiveData)
            {
                var fd = Filter();
                return new MultiNewCharDataInteraction(TagGroup(fd), Start);                
            }
            else
            {
                return new MultiNewCharDataInteraction(TagGroup(buff), Start);
            }
            
        }

        /// <summary>
        /// The time window runs from the current FilterBeginDate to now, Y bounds come from the
        /// given history, and the play state becomes Live before the filter runs.
        /// </summary>
        public async Task<MultiNewCharDataInteraction> LoadActualData(Dictionary<byte, HistoryData> actualData)
        {
            _startActualDate = DateTime.Today.AddDays(-DAYS);
            FilterEndDate    = DateTime.Now;
            ScaleBeginX      = FilterBeginDate.Ticks;
            ScaleEndX        = FilterEndDate.Ticks;
            DefineValueBounds(actualData);
            _ticks           = 0;
            lock(dataLocker)
            {
                // Keys from the given history replace the whole recent store, so channels absent
                // from it lose their series.
                _actualData.Clear();
                foreach (var data in actualData)
                {
                    if (!_actualData.ContainsKey(data.Key))
                    {
                        _actualData.Add(data.Key, data.Value.Data);
                    }
                }
            }
            DataState = State.Live;
            await      ReloadFilter();

            return new MultiNewCharDataInteraction(TagGroup(FilterData), false, IsMaxMinYSetted, MinY, MaxY, Start);
            
        }

        /// <summary>
        /// The filter and scale windows are set to the chosen archive range before Y bounds are
        /// computed from the loaded history.
        /// </summary>
        public async Task<MultiNewCharDataInteraction> LoadArchiveData(Dictionary<byte, HistoryData> archiveData)
        {
            FilterBeginDate  = ArchiveBeginDate;
            FilterEndDate    = ArchiveEndDate;
            ScaleBeginX      = FilterBeginDate.Ticks;
            ScaleEndX        = FilterEndDate.Ticks;
            DefineValueBounds(archiveData);
            _ticks           = 0;
            // This store is filled without dataLocker, unlike the recent store.
            _archiveData.Clear();
            foreach (var data in archiveData)
            {
                if (!_archiveData.ContainsKey(data.Key))
                {
                    _archiveData.Add(data.Key, data.Value.Data);
                }
            }

            DataState = State.Archive;
            await      ReloadFilter();


            return new MultiNewCharDataInteraction(TagGroup(FilterData), FilterBeginDate, FilterEndDate, IsMaxMinYSetted, MinY, MaxY);
           
        }

        

        /// <summary>
        /// Refilters the shown store without changing its data; the Archive result carries the date
        /// window, while other states carry the live flag and Start.
        /// </summary>
        public async Task<MultiNewCharDataInteraction> ReloadData()
        {
            if (DataState == State.Archive)
            {
                await ReloadFilter();
                return new MultiNewCharDataInteraction(TagGroup(FilterData), FilterBeginDate, FilterEndDate, IsMaxMinYSetted, MinY, MaxY);
            }

            await ReloadFilter();
            return new MultiNewCharDataInteraction(TagGroup(FilterData), false, IsMaxMinYSetted, MinY, MaxY, Start);
        }

        /// <summary>
        /// Sets the filter and scale Y ranges to the lowest and highest Y over all channels. Empty
        /// channels are skipped, and if every channel is empty the filter range stays at
        /// double.MaxValue to double.MinValue.
        /// </summary>
        private void DefineValueBounds(
            Dictionary<byte, HistoryData> data
        )
        {
            FilterMinValue = double.MaxValue;
            FilterMaxValue = double.MinValue;
            foreach (var historyData in data.Values)
            {
                if (!historyData.Data.Any()) continue;
                
                var max = historyData.Data.Max(it => it.Y);
                if (max > FilterMaxValue)
                {
                    FilterMaxValue = max;
                }

                var min = historyData.Data.Min(it => it.Y);
                if (min < FilterMinValue)
                {
                    FilterMinValue = min;
                }
            }

            ScaleMinY = FilterMinValue;
            ScaleMaxY = FilterMaxValue;
        }

        /// <summary>
        /// Once the day moves on, the start date falls behind the new cut-off. Each channel is then
        /// rebuilt with only the points strictly after it, and the start date is moved to the
        /// cut-off.
        /// </summary>
        private void CutActualData()
        {
            var newActualStartDate = DateTime.Today.AddDays(-DAYS);
            lock (dataLocker)
            {
                if (_startActualDate < newActualStartDate)
                {
                    Dictionary<byte, List<ChannelData>> buf = new Dictionary<byte, List<ChannelData>>();
                    foreach (var keyValuePair in _actualData)
                    {
                        buf.Add(keyValuePair.Key, keyValuePair.Value.Where(x => x.DateTime > newActualStartDate).ToList());
                    }

                    // The new dictionary replaces the old one while the lock is held, so
                    // AddLiveData's loop then walks the trimmed data.
                    _actualData = buf;
                    _startActualDate = newActualStartDate;
                }
            }
        }

        /// <summary>
        /// The view's new span is compared with the current scale span. For example, with a 10-hour
        /// scale, a 12-hour view gives a diff of 0.2 and keeps the filter, while a 14-hour view
        /// gives 0.4 and refilters.
        /// </summary>
        public bool NeedToFilter(DateTime newBegin, DateTime newEnd)
        {
            var diff = Math.Abs(((double)(newEnd.Ticks - newBegin.Ticks) / (ScaleEndX - ScaleBeginX)) - 1);
            if (newBegin < FilterBeginDate || newEnd > FilterEndDate || diff > 0.3)
            {
                // The widened window adds 30% of the new span on each side, so a 14-hour view gets
                // 4.2 hours more on both ends. The scale itself is set to the exact view.
                var offset = (long)((newEnd.Ticks - newBegin.Ticks) * 0.3);

                FilterBeginDate = new DateTime(newBegin.Ticks - offset);
                FilterEndDate   = new DateTime(newEnd.Ticks   + offset);

                ScaleBeginX = newBegin.Ticks;
                ScaleEndX   = newEnd.Ticks;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same test on the Y axis: refilter when the view leaves the filtered Y range or its
        /// height differs from the scale height by more than 30%.
        /// </summary>
        public bool NeedToFilter(double minValue, double maxValue)
        {
            var diff = Math.Abs(((maxValue - minValue) / (ScaleMaxY - ScaleMinY)) - 1);

            if (minValue < FilterMinValue || maxValue > FilterMaxValue || diff > 0.3)
            {
                var offset = (long)((maxValue - minValue) * 0.3);

                FilterMinValue = minValue - offset;
                FilterMaxValue = maxValue + offset;

                ScaleMinY = minValue;
                ScaleMaxY = maxValue;
                return true;
            }

            return false;
        }

        public void SetGroupList(List<int> channelList)
        {
            ListGroupChannel = channelList.Select(x => (byte)x).ToList();
        }

        /// <summary>
        /// Filters the shown store at the current window and returns the result with the flag set
        /// to true, unlike GetFilterAfterChangeGroup, which passes false.
        /// </summary>
        public MultiNewCharDataInteraction GetFilter()
        {
            var data = Filter();
            return new MultiNewCharDataInteraction(TagGroup(data), true, Start);
        }

        /// <summary>
        /// Used after the channel group changes. It gives an archive-shaped result with the date
        /// window when Archive is shown, and a live-shaped result otherwise.
        /// </summary>
        public MultiNewCharDataInteraction GetFilterAfterChangeGroup()
        {
            
            var data = Filter();
            if (DataState == State.Archive)
            {
                return new MultiNewCharDataInteraction(TagGroup(data), FilterBeginDate, FilterEndDate);

            }
            return new MultiNewCharDataInteraction(TagGroup(data), false, Start);
        }

        /// <summary>
        /// Refilters the shown store and attaches the user Y limits and Start.
        /// </summary>
        public  MultiNewCharDataInteraction GetActualByLive()
        {
            var filterData = Filter();
            return new MultiNewCharDataInteraction(TagGroup(filterData), IsMaxMinYSetted, MinY, MaxY, Start);
        }

        /// <summary>
        /// The Y bounds come from every point of each channel, not just those inside the window, so
        /// the scale does not change while panning. With no points at all, both bounds are 0.
        /// </summary>
        private Dictionary<byte, List<ChannelData>> Filter()
        {
            var max = new List<double>();
            var min = new List<double>();
            lock (dataLocker)
            {
                FilterData.Clear();
                foreach (var keyValuePair in Data)
                {
                    if (!keyValuePair.Value.Any()) continue;

                    max.Add(keyValuePair.Value.Max(x => x.Y));
                    min.Add(keyValuePair.Value.Min(x => x.Y));
                }

                var maxCommon = max.Any() ? max.Max() : 0;
                var minCommon = min.Any() ? min.Min() : 0;
                foreach (var keyValuePair in Data)
                {
                    // Each series is cut to the filter window before reduction, and the filter is
                    // given the same window and the common bounds.
                    var data = CutData(keyValuePair.Value, FilterBeginDate, FilterEndDate);
                    var filterData = _filter.Filter(data.ToArray(), FilterBeginDate, FilterEndDate, minCommon, maxCommon);
                    if (!FilterData.ContainsKey(keyValuePair.Key))
                    {
                        FilterData.Add(keyValuePair.Key, filterData.Cast<ChannelData>().ToList());
                    }
                }

                // A new dictionary is returned with the same lists, so the next clear of
                // FilterData does not empty what the caller holds.
                Dictionary<byte, List<ChannelData>> buff = new Dictionary<byte, List<ChannelData>>();
                foreach (var keyValuePair in FilterData)
                {
                    buff.Add(keyValuePair.Key, keyValuePair.Value);
                }
                return buff;
            }

            
        }

        /// <summary>
        /// Returns the points from the first one at or after start up to, but not including, the
        /// first one at or after end; the indices only mark a time window if the list is in time
        /// order. For example, with points at 10:00, 11:00, 12:00 and 13:00 and a window from 10:30
        /// to 12:30, indices 1 and 3 give 11:00 and 12:00.
        /// </summary>
        private List<ChannelData> CutData(List<ChannelData> data, DateTime start, DateTime end)
        {
            if (data.Count == 0)
            {
                return new List<ChannelData>();
            }

            // If no point is at or after start, the range begins at the first point.
            var beginIndex = data.FindIndex(x => x.DateTime >= start);
            if (beginIndex < 0)
            {
                beginIndex = 0;
            }

            var endIndex = data.FindIndex(x => x.DateTime >= end);
            if (endIndex < 0)
            {
                endIndex = data.Count - 1;
            }

            var count = endIndex - beginIndex;
            // An empty list is returned when end does not come after start in the data, so
            // GetRange never gets a negative count.
            if (count <= 0)
            {
                return new List<ChannelData>();
            }

            return data.GetRange(beginIndex, count);
        }

        /// <summary>
        /// Refilters the whole shown store. The time span is taken from the earliest to the latest
        /// point over all channels, and the Y bounds from the lowest and highest Y, so the window
        /// fields are not used here.
        /// </summary>
        private async Task ReloadFilter()
        {
            var begin = DateTime.MaxValue;
            var end   = DateTime.MinValue;

            double minValue = double.MaxValue;
            double maxValue = double.MinValue;

            List<KeyValuePair<byte, ChannelData[]>> snapshot;

            lock (dataLocker)
            {
                FilterData.Clear();
                // Each channel's list is copied to an array under the lock, so later appends or
                // cuts do not change what is filtered.
                snapshot = Data.Select(x => new KeyValuePair<byte, ChannelData[]>(x.Key, x.Value.ToArray())).ToList();
                foreach (var data in Data)
                {
                    if (data.Value.Count == 0) continue;

                    var e = data.Value.Max(x => x.DateTime);
                    var b = data.Value.Min(x => x.DateTime);

                    if (b < begin) begin = b;
                    if (e > end)   end   = e;

                    var maxTemp = data.Value.Max(it => it.Y);
                    if (maxTemp > maxValue)
                    {
                        maxValue = maxTemp;
                    }

                    var minTemp = data.Value.Min(it => it.Y);
                    if (minTemp < minValue)
                    {
                        minValue = minTemp;
                    }
                }
            }

            // A copy taken under the lock is walked outside it because await cannot appear inside
            // a lock block; only the writes to FilterData are locked.
            foreach (var item in snapshot)
            {
                // Channels are filtered one after another, each awaited before the next starts.
                var a = await _filter.FilterAsync(item.Value, begin, end, minValue,maxValue);
                lock (dataLocker)
                {
                    if (!FilterData.ContainsKey(item.Key))
                    {
                        FilterData.Add(item.Key, a.Cast<ChannelData>().ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only the channels whose numbers are in ListGroupChannel; the new dictionary shares
        /// the value lists with its source.
        /// </summary>
        private Dictionary<byte, List<ChannelData>> TagGroup(Dictionary<byte, List<ChannelData>> dictionary)
        {
            return dictionary
                .Where(x => ListGroupChannel.Any(y => x.Key == y))
                .ToDictionary(i => i.Key, i => i.Value);
        }

        /// <summary>
        /// Same channel selection for the single-reading results that AddLiveData builds.
        /// </summary>
        private Dictionary<byte, ChannelData> TagGroup(Dictionary<byte, ChannelData> dictionary)
        {
            return dictionary
                .Where(x => ListGroupChannel.Any(y => x.Key == y))
                .ToDictionary(i => i.Key, i => i.Value);
        }

        
    }

   
}
