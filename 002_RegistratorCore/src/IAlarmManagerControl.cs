using Registrator.Core.EventLog;
using Registrator.Core.Scales;
using Registrator.DAL;
using System;
using Registrator.Core.Triggers;

namespace Registrator.Core
{
    /// <summary>
    /// Producer-side alarm control, keyed by a trigger, which also reports whether a normal or a
    /// critical alarm is registered.
    /// </summary>
    public interface IAlarmManagerControl
    {
        void RegisterAlarm(TriggerKeyWrapper key, DateTime dt, string message, byte channelNumber, EventCategory category, EventType type);
        void UnregisterAlarm(TriggerKeyWrapper keyWrapper);
        (bool alarmIsRegistered, bool criticalAlarmIsRegistered) GetAlarmInfo(TriggerKeyWrapper keyWrapper);
    }
}
