/*
 * Drives a Modbus slave's holding register from 50 to 90, then 120, then back to 50, while the
 * core registrator reads it through CoreRig. At each step it checks the channel's limit flags, the
 * active and unread alarm lists, and the event log. Each test builds its own rig and module and
 * disposes both afterwards.
 */
using System;
using System.Linq;
using ModbusDevice;
using Registrator.Core;
using Registrator.Core.EventLog;
using Xunit;
using DataType = Registrator.Core.Common.DataType;

namespace Registrator.Tests.Core
{
    [Collection("Core registrator")]
    public class AlarmTests : IDisposable
    {
        private readonly CoreRig rig = new CoreRig();
        private readonly Slave module = new Slave();

        public void Dispose()
        {
            rig.Dispose();
            module.Dispose();
        }

        /// <summary>
        /// Counts the log entries of one type for channel 1 whose time falls within a minute of
        /// now.
        /// </summary>
        private int Events(EventType type) =>
            rig.EventDataDb.GetAll(DateTime.Now.AddMinutes(-1).Ticks, DateTime.Now.AddMinutes(1).Ticks).Data
                .Count(e => e.EventType == (int)type && e.ChannelNumber == 1);

        [Fact]
        public void A_value_past_a_limit_raises_and_logs_the_alarm_which_goes_back_inside_and_is_marked_read()
        {
            module.Bank.Holding[0] = 50;
            module.Start();
            var device = rig.AddTcpModule("Модуль", module.Port, DeviceFilter.Input, "user", CoreRig.Holding("t", 0, DataType.Uint16));
            // Warning limit is 80 and alarm limit is 100, so 90 crosses only the warning limit and
            // 120 crosses both.
            rig.AddChannel(1, device, "t", warningMax: 80, alarmMax: 100, warningMaxEnable: true, alarmMaxEnable: true);
            rig.Start();
            rig.WaitReading(c => c.Single().Value == "50");
            Assert.Empty(rig.Alarms.GetActiveAlarms());

            module.Bank.Holding[0] = 90;
            rig.WaitReading(c => c.Single().IsWarningMax && !c.Single().IsAlarmMax);
            rig.WaitReading(c => c.Single().IsWarningMax); // a further cycle past the limit logs nothing new
            Assert.Empty(rig.Alarms.GetActiveAlarms());
            Assert.Equal(1, Events(EventType.Warning));

            module.Bank.Holding[0] = 120;
            rig.WaitReading(c => c.Single().IsAlarmMax && c.Single().HasAlarms && c.Single().HasUnreadedAlarms);
            rig.WaitReading(c => c.Single().IsAlarmMax);
            var alarm = Assert.Single(rig.Alarms.GetActiveAlarms());
            Assert.Equal(1, alarm.ChannelNumber);
            Assert.False(alarm.IsReaded);
            Assert.Equal(1, Events(EventType.Alarm));

            // Returning inside the limits clears the active alarm, but it stays in the unread list
            // under the same Id until ReadAlarm is called.
            module.Bank.Holding[0] = 50;
            rig.WaitReading(c => !c.Single().IsAlarmMax && !c.Single().HasAlarms);
            Assert.Empty(rig.Alarms.GetActiveAlarms());
            var unread = Assert.Single(rig.Alarms.GetNotReadedAlarms());
            Assert.Equal(alarm.Id, unread.Id);

            rig.Alarms.ReadAlarm(alarm.Id);
            Assert.Empty(rig.Alarms.GetNotReadedAlarms());
            // The channel's unread flag is checked with a wait rather than an assert, because it
            // clears on a later reading cycle.
            rig.WaitReading(c => !c.Single().HasUnreadedAlarms);
        }
    }
}
