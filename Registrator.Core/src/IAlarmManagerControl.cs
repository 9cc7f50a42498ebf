using Registrator.Core.EventLog;
using Registrator.DAL;
using System;
using Registrator.Core.Triggers;

namespace Registrator.Core
{
    /// <summary>
    /// Producer-side alarm control, keyed by a trigger, which also reports whether an alarm of the
    /// key is active and whether all of them are read.
    /// </summary>
    public interface IAlarmManagerControl
    {
        void RegisterAlarm(TriggerKeyWrapper key, DateTime dt, string message, byte channelNumber, EventCategory category, EventType type);
        void UnregisterAlarm(TriggerKeyWrapper keyWrapper);
        (bool hasAlarm, bool isReaded) GetAlarmInfo(TriggerKeyWrapper keyWrapper);
    }
}
