/*
 * Writes journal entries to the event database and announces them to in-process subscribers. Each
 * Log overload takes a shared lock, reopens the database manager if it is closed and creates one
 * or more EventData records. A failed create is reported to App Center Crashes without throwing,
 * and an event is raised afterwards. Single entries raise OnNewEvent and batches of alarms raise
 * OnNewEvents, so a subscriber must listen to both to see every entry. The per-area loggers read
 * the owner-supplied current-user delegate through GetCurrentUser.
 */
using Microsoft.AppCenter.Crashes;
using Jalmenex.Base;
using Jalmenex.Base.Db;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using System;
using System.Collections.Generic;

namespace Registrator.Core.EventLog
{
    public class EventLogger
    {
        private IEventDataDbManager _dbManager;
        /// <summary>
        /// Called on every GetCurrentUser; it decides whose id and name go into user-action
        /// entries.
        /// </summary>
        private Func<(int id, string userName)> _getActualUserFunc;
        private object _locker = new object();

        public event EventHandler<EventModel> OnNewEvent;

        public event EventHandler<IEnumerable<EventModel>> OnNewEvents;

        public (int id, string userName) GetCurrentUser()
        {
            return _getActualUserFunc.Invoke();
        }
    
        public EventLogger(IEventDataDbManager dbManager, Func<(int id, string userName)> getActualUserFunc)
        {
            _dbManager = dbManager;
            _getActualUserFunc = getActualUserFunc;
        }

        public void Log(EventCategory category, EventType type, string message, byte channelNumber, int userId, string userName)
        {
            // The lock serializes the open check, the insert and the notification, so two threads
            // cannot both open the manager or interleave their events.
            lock (_locker)
            {
                if (_dbManager.IsClosed()) _dbManager.Open();

                // One DateTime.Now value is used for both the stored ticks and the model, so the
                // announced time equals the stored one.
                var now = DateTime.Now;
                var result = _dbManager.Create(new EventData((int)type, (int)category, now.Ticks, message, channelNumber, userId, userName));
                // A failed insert is only reported; the event is still raised with whatever
                // result.Data holds.
                if (result.IsError)
                    Crashes.TrackError(new Exception($"Log error: {result.ErrorCode} {result.Message}"));

                OnNewEvent?.Invoke(this, new EventModel(result.Data, message, now, (int)category, (int)type, channelNumber, userName, userId));
            }
        }

        /// <summary>
        /// Same as the overload above, but with a caller-supplied timestamp instead of the current
        /// time.
        /// </summary>
        public void Log(DateTime dt, EventCategory category, EventType type, string message, byte channelNumber, int userId, string userName)
        {
            lock (_locker)
            {
                if (_dbManager.IsClosed()) _dbManager.Open();

                var result = _dbManager.Create(new EventData((int)type, (int)category, dt.Ticks, message, channelNumber, userId, userName));
                if (result.IsError)
                    Crashes.TrackError(new Exception($"Log error: {result.ErrorCode} {result.Message}"));

                OnNewEvent?.Invoke(this, new EventModel(result.Data, message, dt, (int)category, (int)type, channelNumber, userName, userId));
            }
        }

        public void Log(string messagePrefix, EventCategory category, EventType type, IEnumerable<AlarmModel> models, int userId, string userName)
        {
            lock (_locker)
            {
                if (_dbManager.IsClosed()) _dbManager.Open();

                List<EventData> events = new List<EventData>();
                foreach (var model in models)
                {
                    // Each alarm gets its own DateTime.Now reading, and the prefix is prepended
                    // only when it is non-empty.
                    events.Add(new EventData((int)type, (int)category, DateTime.Now.Ticks,
                        string.IsNullOrEmpty(messagePrefix) ? model.Message : messagePrefix + model.Message,
                        model.ChannelNumber, userId, userName));
                }

                var result = _dbManager.Create(events);
                if (result.IsError)
                    Crashes.TrackError(new Exception($"Log error: {result.ErrorCode} {result.Message}"));


                List<EventModel> eventsResult = new List<EventModel>();
                foreach (var data in events)
                    eventsResult.Add(new EventModel(data.Id, data.Value, new DateTime(data.DateTime), data.EventCategory, data.EventType, data.ChannelNumber, userName, userId));

                OnNewEvents?.Invoke(this, eventsResult);
            }
        }

        public static EventModel ToBlModel(IEventData data)
        {
            return new EventModel(data.Id, data.Value, new DateTime(data.DateTime), data.EventCategory, (int)data.EventType,
                data.ChannelNumber, data.UserName, data.UserId);
        }
    }
}
