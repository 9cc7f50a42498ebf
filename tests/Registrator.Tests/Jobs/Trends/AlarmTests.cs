using System;
using System.Linq;
using Registrator.Core;
using Registrator.Core.EventLog;
using Registrator.Tests.Start;
using Registrator.UI.ViewModels;
using Xunit;

namespace Registrator.Tests.Jobs.Trends
{
    [Collection("App")]
    public class AlarmTests
    {
        private readonly AppFixture app;

        public AlarmTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// A reading past the channel's alarm limit raises an alarm, which the main screen shows in the
        /// alarm dialog; back inside the limit the alarm goes (it stays listed, no longer active, and unread),
        /// and the warning limit crossed on the way was logged once; acknowledging marks it read and closes
        /// the dialog.
        /// </summary>
        [Fact]
        public void ReadingPastLimit_OpensAlarmDialog_GoesInsideLimit_AcknowledgeMarksRead()
        {
            TrendsRig.Ensure(app);
            var number = TrendsRig.AlarmChannel.Number;
            var alarms = app.IoC.Resolve<IAlarmManager>();
            TrendsRig.Module.Bank.Holding[TrendsRig.AlarmRegister] = 50;
            TrendsRig.WaitReading(app, TrendsRig.AlarmChannel, 50);
            Assert.DoesNotContain(alarms.GetActiveAlarms(), a => a.ChannelNumber == number);

            // Other tests' alarms may be unread: the new main screen shows them at once, and the new alarm joins them.
            var main = TrendsRig.SignInAgain(app);
            var dialog = alarms.GetNotReadedAlarms().Any() ? WaitForAlarmDialog() : null;

            var excursion = DateTime.Now;
            TrendsRig.Module.Bank.Holding[TrendsRig.AlarmRegister] = (ushort)(TrendsRig.AlarmMax + 50);
            AppFixture.WaitUntil(() => alarms.GetActiveAlarms().Any(a => a.ChannelNumber == number), "alarm raised");
            var alarm = alarms.GetActiveAlarms().Single(a => a.ChannelNumber == number);
            Assert.Contains(alarms.GetNotReadedAlarms(), a => a.Id == alarm.Id);
            dialog = dialog ?? WaitForAlarmDialog();
            Assert.True(main.EventDialogOpen);
            AppFixture.WaitUntil(() => dialog.AlarmsList.Any(a => a.Compare(alarm) && a.IsActive), "alarm listed as active");

            TrendsRig.Module.Bank.Holding[TrendsRig.AlarmRegister] = 50;
            AppFixture.WaitUntil(() => !alarms.GetActiveAlarms().Any(a => a.ChannelNumber == number), "alarm gone");
            AppFixture.WaitUntil(() => dialog.AlarmsList.Any(a => a.Compare(alarm) && !a.IsActive), "alarm listed as gone");
            Assert.Contains(alarms.GetNotReadedAlarms(), a => a.Id == alarm.Id);

            // The excursion also passed the warning limit, going up and coming back: one warning entry.
            TrendsRig.WaitReading(app, TrendsRig.AlarmChannel, 50);
            var logged = app.IoC.Resolve<IStoreEventLog>().GetLog(null, excursion, DateTime.Now, default).Result.Data;
            Assert.Single(logged, e => e.ChannelNumber == number && e.EventType == EventType.Warning);

            dialog.ReadAll();
            AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(dialog), "alarm dialog closed");
            Assert.DoesNotContain(alarms.GetNotReadedAlarms(), a => a.Id == alarm.Id);
            Assert.False(main.EventDialogOpen);
        }

        private DialogNewEventViewModel WaitForAlarmDialog() => app.WaitForShown<DialogNewEventViewModel>();
    }
}
