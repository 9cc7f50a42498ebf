using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Registrator.Core;
using Registrator.Tests.Start;
using Registrator.UI;
using Registrator.UI.Models;
using Registrator.UI.ViewModels;
using Xunit;

namespace Registrator.Tests.Jobs.Trends
{
    [Collection("App")]
    public class TrendTests
    {
        private readonly AppFixture app;

        public TrendTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// The live trend of the current group's channels draws each new reading; paused, it draws none;
        /// an archive period (a finish before the start is refused) shows the readings stored in that period only;
        /// a Y range is applied to the chart, and a minimum above the maximum is refused.
        /// </summary>
        [Fact]
        public void LiveTrend_PauseAndArchivePeriod_YRange()
        {
            var main = TrendsRig.MainScreen(app);
            TrendsRig.Ensure(app);
            var groups = app.IoC.Resolve<IGroupManager>();
            groups.ActualGroup = groups.GetAll().First(g => !g.IsEditable); // "Все", every channel
            var number = (byte)TrendsRig.TrendChannel.Number;
            var trends = TrendsRig.ShowTrends(app, main);
            Assert.Contains(trends.Channels, c => c.Id == TrendsRig.TrendChannel.Id);
            var drawn = new ConcurrentQueue<MultiNewCharDataInteraction>();
            trends.Interaction.Requested += (s, e) => drawn.Enqueue(e.Value);

            // Live: the new reading reaches the chart.
            var periodStart = DateTime.Now.AddSeconds(-2); // the readings are stamped with whole seconds
            TrendsRig.Module.Bank.Holding[TrendsRig.TrendRegister] = 111;
            AppFixture.WaitUntil(() => drawn.Any(d => d.LiveChannelData?.NewData?.TryGetValue(number, out var p) == true && p.Y == 111), "live point 111 drawn");
            var periodEnd = DateTime.Now;
            Thread.Sleep(1500); // the readings are stamped with whole seconds: the next ones come after the period

            // Paused: readings are kept but not drawn.
            TrendsRig.Press(trends.PauseCommand);
            Assert.Equal(ChartDataModel.State.Actual, trends.ChartData.DataState);
            drawn.Clear();
            TrendsRig.Module.Bank.Holding[TrendsRig.TrendRegister] = 222;
            TrendsRig.WaitReading(app, TrendsRig.TrendChannel, 222);
            Assert.Empty(drawn);

            // Archive period: a finish before the start is refused, the chosen period shows its stored readings.
            TrendsRig.Press(trends.OpenFilterCommand);
            var period = app.WaitForShown<DialogDateTimeFilterViewModel>();
            period.StartDate = periodStart;
            period.FinishDate = periodStart.AddMinutes(-5);
            Assert.True(period.ErrorVisibility);
            Assert.False(period.SaveButtonVisibility);
            Assert.Equal(ChartDataModel.State.Actual, trends.ChartData.DataState);
            period.FinishDate = periodEnd;
            Assert.True(period.SaveButtonVisibility);
            period.SaveFilterCommand();
            AppFixture.WaitUntil(() => trends.ChartData.DataState == ChartDataModel.State.Archive && !trends.IsLoadingData, "archive loaded");
            var archive = drawn.Last(d => d.ArchiveChannelData != null).ArchiveChannelData;
            Assert.Equal(periodStart, archive.Start);
            var stored = trends.ChartData.Data[number].Where(p => !p.IsError).ToList();
            Assert.Contains(stored, p => p.Y == 111);
            Assert.DoesNotContain(stored, p => p.Y == 222);
            Assert.All(stored, p => Assert.InRange(p.DateTime, periodStart, periodEnd));

            // Y range: a minimum above the maximum is refused; a valid range is applied to the chart.
            TrendsRig.Press(trends.SetMaxMinYCommand);
            var range = app.WaitForShown<DialogAxisYFilterViewModel>();
            range.IsEnabled = true;
            range.MaxY = 100;
            range.MinY = 300;
            Assert.True(range.ErrorVisibility);
            Assert.False(range.SaveButtonEnabled);
            Assert.False(trends.ChartData.IsMaxMinYSetted);
            range.MinY = -50;
            range.MaxY = 500;
            Assert.True(range.SaveButtonEnabled);
            drawn.Clear();
            range.SaveFilterCommand();
            AppFixture.WaitUntil(() => drawn.Any(d => d.IsMaxMinYSetted && d.MinY == -50 && d.MaxY == 500), "chart redrawn with the Y range");
            Assert.True(trends.ChartData.IsMaxMinYSetted);
            var settings = app.IoC.Resolve<IManagmentFacade>().GetGraphSettings();
            Assert.True(settings.IsMaxMinYSetted);
            Assert.Equal((-50.0, 500.0), (settings.MinY, settings.MaxY));

            // Back as it was: no Y range, live.
            TrendsRig.Press(trends.SetMaxMinYCommand);
            var first = range;
            range = app.WaitForShown<DialogAxisYFilterViewModel>(vm => vm != first);
            range.IsEnabled = false;
            range.SaveFilterCommand();
            AppFixture.WaitUntil(() => !trends.ChartData.IsMaxMinYSetted, "Y range off");
            TrendsRig.Press(trends.PlayCommand);
            Assert.Equal(ChartDataModel.State.Live, trends.ChartData.DataState);
        }
    }
}
