/*
 * Consumer-side alarm access: events raised when alarms appear or go away, queries for active and
 * unread alarms, marking alarms read by id, and clearing, which returns a DAL result.
 */
using Registrator.Core.EventLog;
using Registrator.Core.Triggers;
using Registrator.DAL;
using System;
using System.Collections.Generic;

namespace Registrator.Core
{
    public interface IAlarmManager
    {
        event EventHandler<AlarmModel> OnNewAlarm;
        event EventHandler<AlarmModel> OnGoneAlarm;

        List<AlarmModel> GetActiveAlarms();
        List<AlarmModel> GetNotReadedAlarms();
        void ReadAlarm(long id);
        void ReadAlarms(long[] ids);
        DALResult Clear();
    }
}
