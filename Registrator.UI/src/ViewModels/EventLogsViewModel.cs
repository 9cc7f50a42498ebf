/*
 * Shows stored event-log entries for a chosen date range, filtered and paged, and keeps them
 * current with live events and alarm changes. LoadData fetches the range into _logList, rebuilds
 * the four filter dictionaries from the values it finds, and then calls ReloadList. ReloadList
 * copies the entries that pass every filter into LogItems and sends the view its first window of
 * up to 300 entries. The view pages through LogItems with GetNewDown, GetNewUp and GetTop, which
 * move the _list_start/_list_end window, and DropDown trims the window after live inserts. Filter
 * and date dialogs return their results through Close, and every list change reaches the view as a
 * NewEventLogInteraction raised on Interaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Registrator.Core;
using Registrator.Core.EventLog;
using Registrator.UI.Commands;
using Registrator.UI.Interactions;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;

namespace Registrator.UI.ViewModels
{
    /// <summary>
    /// Every dialog opened here gets this instance as its IDialogClose owner, so all dialog results
    /// come back through Close.
    /// </summary>
    public class EventLogsViewModel : MvxViewModel, IToolbar, IDialogClose
    {
        private readonly ICustomNavigation _navigationService;
        private readonly IStoreEventLog _storeEventLog;
        private readonly IEventLogFacade _eventLogFacade;
        private readonly IAlarmManager _alarmManager;
        /// <summary>
        /// The view's only channel for list changes: the loading flag, a new top item, an alarm
        /// state, a drop count and a fresh window each use a different NewEventLogInteraction
        /// constructor.
        /// </summary>
        public IMvxInteraction<NewEventLogInteraction> Interaction => _interaction;

        #region Fields
        private DateTime _archiveEnd;
        public DateTime ArchiveEnd { get => _archiveEnd;
            set
            {
                if (Equals(_archiveEnd, value))
                    return;
                _archiveEnd = value;
                // Notifying OpenFilterCommand as well lets bindings that read the command re-read
                // it when the range changes.
                RaisePropertyChanged(() => OpenFilterCommand);
                RaisePropertyChanged(() => ArchiveEnd);

            }
        }

        private DateTime _archiveBegin;
        public DateTime ArchiveBegin { get => _archiveBegin;
            set
            {
                if (Equals(_archiveBegin, value))
                    return;
                _archiveBegin = value;
                RaisePropertyChanged(() => OpenFilterCommand);
                RaisePropertyChanged(() => ArchiveBegin);
            }
        }
        /// <summary>
        /// Holds every entry of the loaded range plus live events, unfiltered; LogItems is the
        /// filtered copy, and the window indexes refer to LogItems.
        /// </summary>
        private List<LogEventModel> _logList;
        private List<LogEventModel> _logItems;
        public List<LogEventModel> LogItems { get => _logItems;

            set
            {
                if (Equals(_logItems, value))
                    return;
                _logItems = value;
                RaisePropertyChanged(() => LogItems);
            }
        }

        /// <summary>
        /// Each filter maps a value seen in the log to its checked state; an entry is listed only
        /// when all four filters accept it.
        /// </summary>
        public EventLogFilterModel<EventType> EventType;
        public EventLogFilterModel<string> UserFilter;
        public EventLogFilterModel<byte> ChannelFilter;
        public EventLogFilterModel<string> SystemFilter;

        /// <summary>
        /// Number of entries one scroll step adds; 300 is the largest window the view is kept at.
        /// </summary>
        private const int LoadSize = 100;
        /// <summary>
        /// The view holds LogItems from _list_start up to, but not including, _list_end.
        /// </summary>
        private int _list_end;
        private int _list_start;
        /// <summary>
        /// Zero means the view is at the top, which decides whether a live entry is shown at once
        /// or only shifts the window.
        /// </summary>
        private int _scrollPosition = 0;
        public int ScrollPosition
        {
            get => _scrollPosition;
            set
            {
                if (_scrollPosition == value)
                    return;
                _scrollPosition = value;
                RaisePropertyChanged(() => ScrollPosition);
            }
        }
        private bool _isLoading;
        public bool IsLoading { get => _isLoading;
            set
            {
                if (_isLoading == value)
                    return;
                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }
        private readonly MvxInteraction<NewEventLogInteraction> _interaction = new MvxInteraction<NewEventLogInteraction>();
        /// <summary>
        /// Cancelled in ViewDisappeared so a pending GetLog stops when the view goes away.
        /// </summary>
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();
        #endregion

        private bool _isSubscribed = false;
        
        #region Constructor
        public EventLogsViewModel(ICustomNavigation navigationService, 
            IStoreEventLog storeEventLog, 
            IEventLogFacade eventLogFacade, 
            IAlarmManager alarmManager)
        {
            _navigationService = navigationService;
            _storeEventLog = storeEventLog;
            _eventLogFacade = eventLogFacade;
            _alarmManager = alarmManager;

            // The default range is today, from midnight to 23:59:59.
            ArchiveBegin = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0,0,0);
            ArchiveEnd= new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
            _logList = new List<LogEventModel>();
            LogItems = new List<LogEventModel>();

            
            // Created here so the filters exist before the first load; LoadData replaces them.
            EventType = new EventLogFilterModel<EventType>(FilterType.EventType);
            UserFilter = new EventLogFilterModel<string>(FilterType.User);
            ChannelFilter = new EventLogFilterModel<byte>(FilterType.Channel);
            SystemFilter = new EventLogFilterModel<string>(FilterType.System);
        }
        public override async System.Threading.Tasks.Task Initialize()
        {
            
        }
        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Stops a second reload and a double subscription when the view appears again without
            // having disappeared.
            if (_isSubscribed)
                return;


            LoadData();

            _eventLogFacade.OnNewEvent +=  EventLogFacadeOnOnNewEvent;
            _alarmManager.OnGoneAlarm +=  AlarmManagerOnOnGoneAlarm;
            _alarmManager.OnNewAlarm +=  AlarmManagerOnOnNewAlarm;
            _isSubscribed = true;
        }
        /// <summary>
        /// async void, so callers do not wait for it; the view learns the result through the
        /// interaction raised at the end of ReloadList.
        /// </summary>
        private async void LoadData()
        {
            IsLoading = true;
            _interaction.Raise(new NewEventLogInteraction(true));
            _logList.Clear();
            LogItems.Clear();
            // New filter objects drop earlier checkbox choices; every value found in the new range
            // starts checked.
            EventType = new EventLogFilterModel<EventType>(FilterType.EventType);
            UserFilter = new EventLogFilterModel<string>(FilterType.User);
            ChannelFilter = new EventLogFilterModel<byte>(FilterType.Channel);
            SystemFilter = new EventLogFilterModel<string>(FilterType.System);
            var result = await _storeEventLog.GetLog(null,ArchiveBegin, ArchiveEnd, _tokenSource.Token);
            // A cancelled or failed load carries no data; the next load starts afresh.
            if (result.IsError)
                return;

            // Walks result.Data backwards, so _logList is Data reversed, each entry numbered with
            // its Data position plus one; for three entries the ids run 3, 2, 1 down the list.
            for (var i = result.Data.Count - 1; i >= 0; i--)
            {
                _logList.Add(new LogEventModel((long)(i + 1), result.Data[i]));
                if (!EventType.List.Keys.Contains(result.Data[i].EventType))
                {
                    EventType.List.Add(result.Data[i].EventType, true);
                }
                // The System filter holds at most one key, the text of EventCategory.System, added
                // when the first System entry appears.
                if(SystemFilter.List.Keys.Count == 0 && result.Data[i].EventCategory == EventCategory.System)
                {
                    SystemFilter.List.Add(result.Data[i].EventCategory.ToString(), true);
                }
                if (!UserFilter.List.Keys.Contains(result.Data[i].UserName))
                {
                    UserFilter.List.Add(result.Data[i].UserName, true);
                }
                // Channel 0 never becomes a filter value; entries on channel 0 pass the channel
                // checks in ReloadList and in the live handler.
                if (!ChannelFilter.List.Keys.Contains(result.Data[i].ChannelNumber) && result.Data[i].ChannelNumber != 0)
                {
                    ChannelFilter.List.Add(result.Data[i].ChannelNumber, true);
                }
            }

            // Rebuilds the channel dictionary from its entries sorted by channel number.
            ChannelFilter.List = ChannelFilter.List
                .OrderBy(x => x.Key)
                .ToDictionary(x => x.Key, x => x.Value);
            
            ReloadList();
        }

        private void EventLogFacadeOnOnNewEvent(object sender, EventModel e)
        {
            // Runs on the main thread and returns while IsLoading is set, so an event that arrives
            // during a load or reload never enters _logList.
            base.InvokeOnMainThread(() =>
            {
                    if (IsLoading)
                        return;
                    // Numbered one past the current count, so ids keep rising toward the front of
                    // the list.
                    _logList.Insert(0, new LogEventModel((long) (_logList.Count + 1), e));
                    // Values first seen live are added unchecked, so an event from a new user,
                    // channel or type stays hidden until it is ticked in the filter dialog; only
                    // the System key is added checked.
                    if (!UserFilter.List.Keys.Contains(_logList.First().UserName))
                    {
                        UserFilter.List.Add(_logList.First().UserName, false);
                    }
                    if (!ChannelFilter.List.Keys.Contains(_logList.First().ChannelNumber) && _logList.First().ChannelNumber != 0)
                    {
                        ChannelFilter.List.Add(_logList.First().ChannelNumber, false);
                        ChannelFilter.List = ChannelFilter.List
                            .OrderBy(x => x.Key)
                            .ToDictionary(x => x.Key, x => x.Value);
                    }

                    if (SystemFilter.List.Keys.Count == 0 && _logList.First().EventCategory == EventCategory.System)
                    {
                        SystemFilter.List.Add(_logList.First().EventCategory.ToString(), true);
                    }
                    if (!EventType.List.Keys.Contains(_logList.First().EventType))
                    {
                        EventType.List.Add(_logList.First().EventType, false);
                    }
                    var user = UserFilter.List.Any(x => x.Key == _logList.First().UserName && x.Value);
                    var channel = _logList.First().ChannelNumber == 0 || ChannelFilter.List.Any(x => x.Key == _logList.First().ChannelNumber && x.Value);
                    // For a System entry the System key exists by now, since it is added just
                    // above if missing, so First() reads its checked state.
                    var system = _logList.First().EventCategory !=  EventCategory.System || SystemFilter.List.First().Value;
                    var type = EventType.List.Any(x => x.Key == _logList.First().EventType && x.Value);
                    
                    if (user && system && channel && type)
                    {
                        LogItems.Insert(0, new LogEventModel(_logList.First()));
                        // At the top the view gets the item and the window grows by one. When the
                        // view is scrolled away, the item lands ahead of the window, so both
                        // bounds move to keep pointing at the same entries: [100, 400) becomes
                        // [101, 401).
                        if (ScrollPosition == 0)
                        {
                            _list_end++;
                            _interaction.Raise(new NewEventLogInteraction(LogItems.First()));
                        }
                        else
                        {
                            _list_start++;
                            _list_end++;
                        }

                        // A window that has grown past 300 entries is trimmed here.
                        DropDown();
                    }
                    
                },
                true);
        }
        
        private void AlarmManagerOnOnNewAlarm(object sender, AlarmModel e)
        {
            // Finds the log entry for the alarm in LogItems and tells the view it is active; an
            // alarm whose entry is filtered out changes nothing. Skipped while loading, because
            // ReloadList marks active alarms itself.
            base.InvokeOnMainThread(() => {

                if (IsLoading)
                    return;
                var index = BinaryFind(LogItems, e);
                     
                if (index != -1)
                {
                    LogItems[index].IsActive = true;
                     _interaction.Raise(new NewEventLogInteraction(LogItems[index], NewEventLogInteraction.NewEventType.Active));
                }
            }, true);
        }

        private void AlarmManagerOnOnGoneAlarm(object sender, AlarmModel e)
        {
            base.InvokeOnMainThread(() => {
                // Same lookup as the new-alarm handler, but marks the entry inactive and has no
                // IsLoading check.
                var index = BinaryFind(LogItems, e);
                if (index != -1)
                {
                    LogItems[index].IsActive = false;
                    _interaction.Raise(new NewEventLogInteraction(LogItems[index], NewEventLogInteraction.NewEventType.Deactive));
                }
            }, true);
        }

        /// <summary>
        /// Keeps the window the view holds at no more than 300 entries. For example, with start 0
        /// and end 305, the view is told to drop 5 entries and the end goes back to start + 300.
        /// </summary>
        public void DropDown()
        {
            if (_list_end - _list_start <= 300) return;

            var needDrop = (_list_end - _list_start) - 300;
            _list_end = _list_start + 300;
            _interaction.Raise(new NewEventLogInteraction(needDrop));

        }

        #endregion



        #region Commands
        private MvxRelayCommand _openFilterCommand;
        public IMvxCommand OpenFilterCommand =>
            _openFilterCommand ?? (_openFilterCommand = new MvxRelayCommand(
                () => _navigationService.Navigate<DialogDateTimeFilterViewModel, DialogDateTimeFilterModel>(new DialogDateTimeFilterModel(ArchiveBegin, ArchiveEnd, DateTimeFilterType.DateTime, this, 7)),
                TimeSpan.FromSeconds(1)
            ));

        private IMvxCommand _filterUserCommand;
        public IMvxCommand FilterUserCommand => _filterUserCommand ?? (_filterUserCommand = new MvxRelayCommand(
            () =>
            {
                // The filter is copied into an object-keyed dictionary so one dialog type serves
                // all four key types; the edits come back in Close tagged with FilterType, and
                // casts there restore the key type.
                var model = new Dictionary<object, bool>();
                
                foreach (var item in UserFilter.List)
                {
                    model.Add(item.Key, item.Value);
                }
                _navigationService.Navigate<DialogFilterViewModel, DialogFilterModel>(new DialogFilterModel(FilterType.User,model, this, false));
            },
                TimeSpan.FromSeconds(2)
        ));

        private IMvxCommand _filterChannelCommand;
        public IMvxCommand FilterChannelCommand => _filterChannelCommand ?? (_filterChannelCommand = new MvxRelayCommand(
            () =>
            {
                var model = new Dictionary<object, bool>();

                foreach (var item in ChannelFilter.List)
                {
                    model.Add(item.Key, item.Value);
                }
                _navigationService.Navigate<DialogFilterViewModel, DialogFilterModel>(new DialogFilterModel(FilterType.Channel, model, this, false));
            },
                TimeSpan.FromSeconds(2)
            ));
        private IMvxCommand _filterSystemCommand;
        public IMvxCommand FilterSystemCommand => _filterSystemCommand ?? (_filterSystemCommand = new MvxRelayCommand(
            () =>
            {
                var model = new Dictionary<object, bool>();

                foreach (var item in SystemFilter.List)
                {
                    model.Add(item.Key, item.Value);
                }
                // Only the System dialog passes true as the last argument.
                _navigationService.Navigate<DialogFilterViewModel, DialogFilterModel>(new DialogFilterModel(FilterType.System, model, this,true));
            },
                TimeSpan.FromSeconds(2)
            ));
        private IMvxCommand _filterTypeCommand;
        public IMvxCommand FilterTypeCommand => _filterTypeCommand ?? (_filterTypeCommand = new MvxRelayCommand(
            () =>
            {
                var model = new Dictionary<object, bool>();

                foreach (var item in EventType.List)
                {
                    model.Add(item.Key, item.Value);
                }
                _navigationService.Navigate<DialogFilterViewModel, DialogFilterModel>(new DialogFilterModel(FilterType.EventType, model, this, false));
            }, 
            TimeSpan.FromSeconds(2)
        ));

        private MvxRelayCommand _backCommand;
        public IMvxCommand BackCommand => _backCommand ?? (_backCommand = new MvxRelayCommand(() =>
                {
                    // Leaves the log view for the main view.
                    _navigationService.NavigateToMain();
                },
                TimeSpan.FromSeconds(1)
            )
        );
        #endregion
        public void Close(object result)
        {
            // Close receives either a new date range or one edited filter dictionary.
            if (result is DialogDateTimeFilterModel newDate)
            {
                ArchiveBegin = newDate.StartDateTime;
                ArchiveEnd = newDate.FinishDateTime;
                // LoadData rebuilds the filters and ends with ReloadList, and the KeyValuePair
                // test below then fails for a date result and returns.
                LoadData();
            }
            // The chosen filter is cleared and refilled from the dialog's dictionary; each key is
            // cast back to the filter's key type, so a key of another type throws
            // InvalidCastException.
            if (!(result is KeyValuePair<FilterType, Dictionary<object, bool>> newFilter)) return;
            
            if (newFilter.Key == FilterType.User)
            {
                UserFilter.List.Clear();
                foreach (var item in newFilter.Value)
                {
                    UserFilter.List.Add((string)item.Key, item.Value);
                }
            }
            if (newFilter.Key == FilterType.Channel)
            {
                ChannelFilter.List.Clear();
                foreach (var item in newFilter.Value)
                {
                    ChannelFilter.List.Add((byte)item.Key, item.Value);
                }
            }
            if (newFilter.Key == FilterType.EventType)
            {
                EventType.List.Clear();
                foreach (var item in newFilter.Value)
                {
                    EventType.List.Add((EventType)item.Key, item.Value);
                }
            }
            if (newFilter.Key == FilterType.System)
            {
                SystemFilter.List.Clear();
                foreach (var item in newFilter.Value)
                {
                    SystemFilter.List.Add((string)item.Key, item.Value);
                }
            }
            // Filters the whole of _logList again and resets the window to the top.
            ReloadList();
            
        }

        public async void ReloadList()
        {
            // Filtering runs on a worker thread through Task.Run. After it finishes, IsLoading is
            // cleared and the view receives the first window, flagged true.
            List<LogEventModel> returnList = new List<LogEventModel>();
            IsLoading = true;
            _interaction.Raise(new NewEventLogInteraction(true));
            await System.Threading.Tasks.Task.Run(() =>
            {
                LogItems.Clear();
                // LogItems is rebuilt from new LogEventModel objects, so currently active alarms
                // are marked on them again below.
                var activeAlarms = _alarmManager.GetActiveAlarms();
                foreach (var item in _logList)
                {
                    var user = UserFilter.List.Any(x => x.Key == item.UserName && x.Value);
                    // An entry passes on channel when no channel values are known, when its
                    // channel is 0, or when its channel is checked.
                    var channel = ChannelFilter.List.Count == 0 ||  ChannelFilter.List.Any(x => x.Key == item.ChannelNumber && x.Value || item.ChannelNumber == 0);
                    // A System entry passes when the System key is checked; since that filter
                    // holds at most one key, Any reads that one flag.
                    var system = item.EventCategory != EventCategory.System || SystemFilter.List.Any(x => x.Value);
                    var type = EventType.List.Any(x => x.Key == item.EventType && x.Value);

                    if (user && system && channel && type)
                    {
                        LogItems.Add(new LogEventModel(item));
                    }
                }

                foreach (var item in activeAlarms)
                {
                    var index = BinaryFind(LogItems, item);
                    if(index != -1)
                        LogItems[index].IsActive = true;
                }

                // Example: with 1000 entries in _logList and 40 passing, GetListEnd gives 300, the
                // end is capped to 40 and all of LogItems is sent; with 500 passing, the first 300
                // are sent.
                _list_start = 0;
                _list_end = GetListEnd();
                
                if (LogItems.Count < _list_end)
                {
                    _list_end = LogItems.Count;
                    // Here the view receives the LogItems list itself, not a copy.
                    returnList = LogItems;
                    return;
                }

                returnList = LogItems.GetRange(0, _list_end);
            });
            IsLoading = false;
            _interaction.Raise(new NewEventLogInteraction(returnList,true));

            
        }

        /// <summary>
        /// Moves the window down for a downward scroll. Example: window [0, 300) with 450 items
        /// returns items 300..399 and becomes [100, 400).
        /// </summary>
        public List<LogEventModel> GetNewDown()
        {
            if (LogItems.Count >= _list_end + LoadSize)
            {
                var resultList = LogItems.GetRange(_list_end, LoadSize);
                _list_start += LoadSize;
                _list_end += LoadSize;
                return resultList;
            }

            // A shorter remainder is handed over whole. From [100, 400) with 450 items, items
            // 400..449 are returned, the start becomes 150 and GetListEnd sets the end to 450 when
            // _logList has more than 300 entries.
            if (LogItems.Count > _list_end)
            {
                var resultList = LogItems.GetRange(_list_end, LogItems.Count - _list_end);
                _list_start += (LogItems.Count - _list_end);
                _list_end = GetListEnd();
                return resultList;
            }
            return new List<LogEventModel>();
        }
        /// <summary>
        /// Moves the window up for an upward scroll. Example: [250, 550) returns items 150..249 and
        /// becomes [150, 450); a start of 100 or less returns everything above the window and the
        /// start becomes 0.
        /// </summary>
        public List<LogEventModel> GetNewUp()
        {
            if (_list_start - LoadSize > 0)
            {
                _list_end -= LoadSize;
                _list_start -= LoadSize;
                return LogItems.GetRange(_list_start,LoadSize);
            }
            if (_list_start > 0)
            {
                var resultList = LogItems.GetRange(0, _list_start);
                _list_end -= _list_start;
                _list_start = 0;
                return resultList;
            }

            return new List<LogEventModel>();
        }

        /// <summary>
        /// Jumps back to the first window; it returns an empty list when the view is already at the
        /// top.
        /// </summary>
        public List<LogEventModel> GetTop()
        {
            if (_list_start == 0)
            {
                return new List<LogEventModel>();
            }
            _list_start = 0;
            if (LogItems.Count <= 300)
            {
                _list_end = LogItems.Count;
                return LogItems;
            }

            _list_end = GetListEnd();
            return LogItems.GetRange(0, _list_end);
        }
        /// <summary>
        /// Counts the unfiltered _logList, not LogItems; with more than 300 entries the end is 300
        /// past the start, so a start of 150 gives 450.
        /// </summary>
        private int GetListEnd()
        {
            if (_logList.Count > 300)
            {
                return 300 + _list_start;
            }

            return _logList.Count;
        }

        /// <summary>
        /// Expects LogItems in descending date order: an alarm later than the middle entry moves
        /// the search toward index 0. Returns the matching index or -1.
        /// </summary>
        private int BinaryFind(List<LogEventModel> inputArray, AlarmModel key)
        {
            var first = 0;
            var last = inputArray.Count - 1;

            while (first <= last)
            {
                var middle = (first + last) / 2;

                // Several entries can share a timestamp. The search widens over the run of equal
                // dates and picks the first entry whose Compare matches the alarm. If none
                // matches, -1 is returned.
                if (inputArray[middle].Date == key.DateTime)
                {
                    var searchUpwards = middle;
                    var searchDownwards = middle;
                    // The scan bounds stop one step past the run of equal dates on each side,
                    // unless they reach an end of the list; those neighbours are only tested with
                    // Compare.
                    while (inputArray[searchUpwards].Date == key.DateTime)
                    {
                        if (searchUpwards < inputArray.Count - 1)
                            searchUpwards++;
                        else
                            break;
                    }
                    while (inputArray[searchDownwards].Date == key.DateTime && searchDownwards > 0)
                    {
                        searchDownwards--;
                    }

                    for (var i = searchDownwards; i <= searchUpwards; i++)
                    {
                        if (inputArray[i].Compare(key))
                        {
                            return i;
                        }
                    }

                    return -1;
                }

                if (key.DateTime > inputArray[middle].Date)
                {
                    last = middle - 1;
                }
                else
                {
                    first = middle + 1;
                }
            }
            return -1;
        }

        public override void ViewDisappeared()
        {
            // A new token source lets the next LoadData start with an uncancelled token; resetting
            // _isSubscribed makes the next ViewAppeared reload and subscribe again.
            _tokenSource.Cancel();
            _tokenSource = new CancellationTokenSource();
            _eventLogFacade.OnNewEvent -= EventLogFacadeOnOnNewEvent;
            _alarmManager.OnGoneAlarm -=AlarmManagerOnOnGoneAlarm;
            _alarmManager.OnNewAlarm -= AlarmManagerOnOnNewAlarm;
            _isSubscribed = false;
            base.ViewDisappeared();
        }
    }

    
}
