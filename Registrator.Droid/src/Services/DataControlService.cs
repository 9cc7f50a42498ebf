/*
 * Runs bulk maintenance across the per-table database managers given to the constructor. It can
 * shift stored timestamps by a time span, or wipe stored records either with or without the event
 * log. Each public method calls the managers one after another in a fixed order. If one call
 * throws, the tables handled before it stay changed and the ones after it are left untouched.
 */
using Android.Content;
using Android.OS;
using Jalmenex.Base.Db;
using Registrator.Core.Service;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using System;

namespace Registrator.Droid.Services
{
    public class DataControlService : IDataControlService
    {
        IDeviceDbManager _deviceManager;
        IChannelDbManager _channelManager;
        IDataDbManager _dataManager;
        IDataConfDbManager _channelConfDbManager;
        IRelayDbManager _relayDb;
        IRelayDataDbManager _relayDataDb;
        IAlarmDbManager _alarmDbManager;
        IEventDataDbManager _eventDataDbManager;
        ITriggerDbManager _triggerDbManager;

        public DataControlService(
            IDeviceDbManager deviceDbManager,
            IChannelDbManager channelDbManager,
            IDataConfDbManager channelConfDbManager,
            IDataDbManager dataDbManager,
            IRelayDbManager relayDb,
            IRelayDataDbManager relayDataDb,
            IAlarmDbManager alarmDbManager,
            IEventDataDbManager eventDataDbManager,
            ITriggerDbManager triggerDbManager)
        {
            _deviceManager = deviceDbManager;
            _channelManager = channelDbManager;
            _dataManager = dataDbManager;
            _channelConfDbManager = channelConfDbManager;
            _relayDb = relayDb;
            _relayDataDb = relayDataDb;
            _alarmDbManager = alarmDbManager;
            _eventDataDbManager = eventDataDbManager;
            _triggerDbManager = triggerDbManager;
        }

        /// <summary>
        /// Moves timestamps by span in the channel configuration, channel, data, device, relay
        /// data, alarm and event tables; trigger records are not shifted by this method.
        /// </summary>
        public void ShiftByTime(TimeSpan span)
        {
            _channelConfDbManager.ShiftAllByTime(span);
            _channelManager.ShiftAllByTime(span);
            _dataManager.ShiftAllByTime(span);
            _deviceManager.ShiftAllByTime(span);

            _relayDataDb.ShiftAllByTime(span);
            _alarmDbManager.ShiftAllByTime(span);
            _eventDataDbManager.ShiftAllByTime(span);
        }

        /// <summary>
        /// Clears the same seven tables that ShiftByTime shifts, plus the triggers, for eight
        /// managers in all.
        /// </summary>
        public void RemoveAllData()
        {
            _channelConfDbManager.RemoveAll();
            _channelManager.RemoveAll();
            _dataManager.RemoveAll();
            _deviceManager.RemoveAll();
            _relayDataDb.RemoveAll();
            _alarmDbManager.RemoveAll();
            _eventDataDbManager.RemoveAll();
            _triggerDbManager.RemoveAll();
        }


        /// <summary>
        /// Same sequence as RemoveAllData except the event data manager is skipped, so recorded
        /// events survive the wipe.
        /// </summary>
        public void RemoveAllDataWithoutEvents()
        {
            _channelConfDbManager.RemoveAll();
            _channelManager.RemoveAll();
            _dataManager.RemoveAll();
            _deviceManager.RemoveAll();
            _relayDataDb.RemoveAll();
            _alarmDbManager.RemoveAll();
            _triggerDbManager.RemoveAll();
        }
    }
}
