/*
 * Keeps alarms for trigger keys in the alarm store, mirrors their state changes into the main
 * event log and raises events to subscribers. Registering an alarm for a key first deactivates any
 * active alarm with the same tag, then stores a new active, unread one. Unregistering deactivates
 * unread alarms and deletes read ones. Reading marks alarms as read by id, either one at a time or
 * in batches of 900. Several read and clear calls reopen the store first if it is closed.
 */
using Registrator.Core.EventLog;
using Registrator.Core.Triggers;
using Registrator.DAL;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Registrator.Core {
    public class AlarmManager : IAlarmManager, IAlarmManagerControl {

        IAlarmDbManager _alarmDbManager;
        IMainEventLog _mainEventLog;

        public AlarmManager(IAlarmDbManager alarmDbManager, IMainEventLog mainEventLog) {
            this._alarmDbManager = alarmDbManager;
            this._mainEventLog = mainEventLog;
        }


        /// <summary>
        /// Зарегистрировать помеху с данной меткой
        /// </summary>
        /// <param name="key"></param>
        /// <param name="message"></param>
        public void RegisterAlarm(TriggerKeyWrapper key, DateTime dt, string message, byte channelNumber, EventCategory category, EventType type) {
            // If the tag lookup fails, nothing is changed, no new alarm is created and no event is
            // raised.
            var getResult = _alarmDbManager.GetByTag(key.Key);

            if (!getResult.IsError) {

                foreach (var item in getResult.Data) {
                    if (item.IsActive) {
                        // The row is rebuilt with its read flag kept and its active flag set to
                        // false, and the gone event carries this updated state rather than the row
                        // as read.
                        var alarmData = AlarmModel.FromDbModel(item).ToDbModel(item.IsReaded, false);
                        _alarmDbManager.Edit(alarmData);
                        OnGoneAlarm?.Invoke(this, AlarmModel.FromDbModel(alarmData));
                    }
                }

                var model = new AlarmModel(key, dt, message, channelNumber, (int)type, (int)category);
                // The new row is stored unread and active. The store's result data then becomes
                // the model's Id, replacing the -1 the model was built with.
                var result = _alarmDbManager.Create(model.ToDbModel(false, true));
                model.Id = result.Data;
                OnNewAlarm?.Invoke(this, model);
            }
        }


        /// <summary>
        /// Пометить помеху как неактивную
        /// </summary>
        /// <param name="keyWrapper"></param>
        public void UnregisterAlarm(TriggerKeyWrapper keyWrapper) {

            var result = _alarmDbManager.GetByTag(keyWrapper.Key);
            var itemsForDelete = new List<long>();

            if (!result.IsError) {
                foreach (var item in result.Data) {
                    if (item.IsActive) {
                        // Only alarms that are still active are reported to the main event log as
                        // removed.
                        _mainEventLog.UnregisterAlarm(
                            item.Message, item.Tag,

                            item.ChannelNumber,

                            // Тут всегда категория канала, т.к. это снятие тревоги с прибора
                            EventCategory.Channel);
                    }

                    // Read rows are collected for deletion instead of being edited. An unread
                    // active row is kept but written back as inactive, since ToDbModel gets
                    // !IsActive, which is false here. Unread inactive rows are left as they are.
                    if (item.IsReaded) {
                        itemsForDelete.Add(item.Id);
                    }
                    else if (item.IsActive) {
                        _alarmDbManager.Edit(AlarmModel.FromDbModel(item).ToDbModel(item.IsReaded, !item.IsActive));
                    }

                    // The gone event is raised for every row with this tag, including inactive
                    // ones, and carries the row as it was read before any edit or removal.
                    OnGoneAlarm?.Invoke(this, AlarmModel.FromDbModel(item));
                }
            }

            if (itemsForDelete.Any()) {
                // Read ids are deleted in batches of at most 900. A failed batch is reported to
                // App Center Crashes, and the remaining batches still run.
                foreach (var itemGroup in Split(itemsForDelete.ToArray(), 900)) {
                    var removeResult = _alarmDbManager.Remove(itemGroup);
                    if (removeResult.IsError) {
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception($"Can't remove alarms by ids: {removeResult.ErrorCode} , {removeResult.Message}"));
                    }
                }
            }

            _alarmDbManager.GetByTag(keyWrapper.Key);
        }


        /// <summary>
        /// Событие - установлена помеха
        /// </summary>
        public event EventHandler<AlarmModel> OnNewAlarm;

        /// <summary>
        /// Событие - снята помеха
        /// </summary>
        public event EventHandler<AlarmModel> OnGoneAlarm;

        /// <summary>
        /// Получить активыне тревоги
        /// </summary>
        /// <returns></returns>
        public List<AlarmModel> GetActiveAlarms() {
            // The store is reopened if needed before active alarms are queried.
            OpenDbIfNeed();

            return _alarmDbManager.GetByActive(true).Data.Select(x => AlarmModel.FromDbModel(x)).ToList();
        }


        public void ReadAlarm(long id) {
            OpenDbIfNeed();
            var alarmDataResult = _alarmDbManager.Get(id);
            if (!alarmDataResult.IsError && alarmDataResult.Data != null) {
                var alarmModel = AlarmModel.FromDbModel(alarmDataResult.Data);
                // Sets the read flag while keeping the row's current active flag. ToDbModel stamps
                // the read time with the current ticks.
                _alarmDbManager.Edit(alarmModel.ToDbModel(true, alarmDataResult.Data.IsActive));
                _mainEventLog.ReadAlarm(alarmModel.Message, alarmDataResult.Data.Tag, alarmDataResult.Data.ChannelNumber);
            }
        }


        public void ReadAlarms(long[] ids) {
            // An empty array returns before the store is opened.
            if (!ids.Any()) {
                return;
            }

            OpenDbIfNeed();

            foreach (var itemArray in Split(ids, 900)) {
                var alarmsDataResult = _alarmDbManager.Get(itemArray.ToArray());
                if (!alarmsDataResult.IsError && alarmsDataResult.Data != null && alarmsDataResult.Data.Any()) {
                    foreach (var alarmData in alarmsDataResult.Data) {
                        // Each row is updated in place by Read. The whole batch is then written
                        // back with one Edit call and passed to the event log as models.
                        alarmData.Read();
                    }

                    _alarmDbManager.Edit(alarmsDataResult.Data.Cast<AlarmData>());
                    var readModels = AlarmModel.FromDbModels(alarmsDataResult.Data);
                    _mainEventLog.ReadAlarms(readModels);
                }
            }
        }


        /// <summary>
        /// Получить непрочитанные тревоги
        /// </summary>
        /// <returns></returns>
        public List<AlarmModel> GetNotReadedAlarms() {
            return _alarmDbManager.GetByReading(false).Data.Select(x => AlarmModel.FromDbModel(x)).ToList();
        }


        /// <summary>
        /// Очистить все тревоги, которые есть
        /// </summary>
        /// <returns></returns>
        public DALResult Clear() {
            OpenDbIfNeed();
            // Deletes every alarm regardless of its active or read state, and converts the store
            // result to a DALResult.
            var result = _alarmDbManager.RemoveAll();
            return DALResult.Convert(result);
        }

        public (bool hasAlarm, bool isReaded) GetAlarmInfo(TriggerKeyWrapper keyWrapper) {
            var result = _alarmDbManager.GetByTag(keyWrapper.Key);

            if (!result.IsError) {
                // hasAlarm is true if any row with the tag is active. isReaded uses All, so a tag
                // with no rows gives (false, true), the same as a failed lookup.
                var hasAlarm = result.Data.Any(x => x.IsActive);
                var isReaded = result.Data.All(x => x.IsReaded);

                return (hasAlarm, isReaded);
            }

            return (false, true);
        }

        /// <summary>
        /// Opens the store only when it reports itself closed. The returned value is always true.
        /// </summary>
        bool OpenDbIfNeed() {
            var isClosed = _alarmDbManager.IsClosed();
            if (isClosed) {
                _alarmDbManager.Open();
            }

            return true;
        }

        /// <summary>
        /// Yields lazy chunks of up to size elements, and the float division rounds the chunk count
        /// up. For example, 1901 ids with size 900 give i = 0, 1, 2 and chunks of 900, 900 and 101.
        /// Exactly 900 ids give one chunk, and an empty array gives none.
        /// </summary>
        IEnumerable<IEnumerable<T>> Split<T>(T[] array, int size) {
            for (var i = 0; i < (float)array.Length / size; i++) {
                yield return array.Skip(i * size).Take(size);
            }
        }

    }
}
