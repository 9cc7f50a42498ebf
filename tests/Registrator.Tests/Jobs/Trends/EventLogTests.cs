using System;
using System.Linq;
using Registrator.Core;
using Registrator.Core.EventLog;
using Registrator.Core.Models.Managment;
using Registrator.Core.Users;
using Registrator.Tests.Start;
using Registrator.UI.Models.Dialog;
using Registrator.UI.ViewModels;
using Xunit;

namespace Registrator.Tests.Jobs.Trends
{
    [Collection("App")]
    public class EventLogTests
    {
        private readonly AppFixture app;

        public EventLogTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// The journal lists today's logged events, newest first, and a new one goes on top; it is
        /// filtered by user, channel and type; a period (a finish before the start is refused) lists the events
        /// logged in it.
        /// </summary>
        [Fact]
        public void JournalListsEvents_NewOnTop_FilteredByUserChannelTypeAndPeriod()
        {
            var main = TrendsRig.MainScreen(app);
            TrendsRig.Ensure(app);
            var user = app.IoC.Resolve<IUserManager>().ActualUser.Name;
            var channel = TrendsRig.TrendChannel;
            var number = (byte)channel.Number;
            var logged = app.IoC.Resolve<IStoreEventLog>().GetLog(null, DateTime.Today, DateTime.Today.AddDays(1).AddSeconds(-1), default).Result.Data;
            Assert.Contains(logged, e => e.ChannelNumber == number && e.Message.Contains($"добавил канал №{number}"));

            var journal = TrendsRig.Next<EventLogsViewModel>(app, () => TrendsRig.Press(main.OpenEventLogCommand));
            AppFixture.WaitUntil(() => !journal.IsLoading && journal.LogItems.Count >= logged.Count, "journal loaded");
            Assert.All(logged, e => Assert.Contains(journal.LogItems, i => i.Date == e.DateTime && i.Message == e.Message));
            Assert.Equal(journal.LogItems.Select(i => i.Date).OrderByDescending(d => d), journal.LogItems.Select(i => i.Date));

            // A new event (a change of the channel's settings) goes on top.
            var beforeChange = DateTime.Now;
            var managment = app.IoC.Resolve<IManagmentFacade>();
            var edited = managment.EditChannel(new EditChannelForm(channel.Id, channel.Name, channel.DeviceConfig.Id, channel.Number, channel.Register.Code,
                true, channel.Color, "°" + Guid.NewGuid().ToString("N").Substring(0, 3), 0, 0, 0, 0, false, false, false, false));
            Assert.False(edited.IsError, edited.Message);
            AppFixture.WaitUntil(() => journal.LogItems.FirstOrDefault()?.Message.Contains($"изменил настройки канала №{number}") == true, "new event on top");
            Assert.Equal((number, user), (journal.LogItems[0].ChannelNumber, journal.LogItems[0].UserName));

            // By user: without the signed-in user none of its events are listed.
            var count = journal.LogItems.Count;
            Filter(journal, journal.FilterUserCommand, items => Tap(items.Single(i => Equals(i.Title, user))));
            Assert.DoesNotContain(journal.LogItems, i => i.UserName == user);
            Filter(journal, journal.FilterUserCommand, items => Tap(items.Single(i => i.IsAll)));
            Assert.True(journal.LogItems.Count >= count);

            // By channel: just this channel's events (and those of no channel).
            Filter(journal, journal.FilterChannelCommand, items =>
            {
                Tap(items.Single(i => i.IsAll));
                Tap(items.Single(i => Equals(i.Title, number)));
            });
            Assert.Contains(journal.LogItems, i => i.ChannelNumber == number);
            Assert.All(journal.LogItems, i => Assert.Contains(i.ChannelNumber, new byte[] { 0, number }));
            Filter(journal, journal.FilterChannelCommand, items => Tap(items.Single(i => i.IsAll)));
            Assert.True(journal.LogItems.Count >= count);

            // By type: without the information events.
            Filter(journal, journal.FilterTypeCommand, items => Tap(items.Single(i => Equals(i.Title, EventType.Info))));
            Assert.DoesNotContain(journal.LogItems, i => i.EventType == EventType.Info);
            Filter(journal, journal.FilterTypeCommand, items => Tap(items.Single(i => i.IsAll)));
            Assert.True(journal.LogItems.Count >= count);

            // By period: a finish before the start is refused; the period from just before the change lists it alone of these.
            TrendsRig.Press(journal.OpenFilterCommand);
            var period = app.WaitForShown<DialogDateTimeFilterViewModel>();
            var day = (journal.ArchiveBegin, journal.ArchiveEnd);
            period.StartDate = beforeChange;
            period.FinishDate = beforeChange.AddMinutes(-1);
            Assert.True(period.ErrorVisibility);
            Assert.False(period.SaveButtonVisibility);
            Assert.Equal(day, (journal.ArchiveBegin, journal.ArchiveEnd));
            period.FinishDate = beforeChange.AddMinutes(5);
            Assert.True(period.SaveButtonVisibility);
            period.SaveFilterCommand();
            AppFixture.WaitUntil(() => journal.ArchiveBegin == beforeChange && !journal.IsLoading && journal.LogItems.Count > 0, "period loaded");
            Assert.Contains(journal.LogItems, i => i.Message.Contains($"изменил настройки канала №{number}"));
            Assert.DoesNotContain(journal.LogItems, i => i.Message.Contains($"добавил канал №{number}"));
            Assert.All(journal.LogItems, i => Assert.InRange(i.Date, beforeChange, beforeChange.AddMinutes(5)));

            TrendsRig.Next<ChannelsViewModel>(app, () => TrendsRig.Press(journal.BackCommand));
        }

        /// <summary>A user's tap on a row of the filter dialog.</summary>
        private static void Tap(DialogFilterItemModel item) => item.SelectCommand();

        /// <summary>Opens the filter dialog, taps its rows, saves, and waits for the journal to list again.</summary>
        private void Filter(EventLogsViewModel journal, MvvmCross.Commands.IMvxCommand open, Action<MvvmCross.ViewModels.MvxObservableCollection<DialogFilterItemModel>> taps)
        {
            var dialog = TrendsRig.Next<DialogFilterViewModel>(app, () => TrendsRig.Press(open, 2.1));
            taps(dialog.DialogFilterItems);
            TrendsRig.Press(dialog.SaveCommand);
            AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(dialog) && !journal.IsLoading, "journal filtered");
        }
    }
}
