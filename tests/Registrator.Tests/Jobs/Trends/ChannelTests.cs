using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Registrator.Core;
using Registrator.Tests.Jobs.Shell;
using Registrator.Tests.Start;
using Registrator.UI;
using Registrator.UI.Models;
using Registrator.UI.ViewModels;
using Xunit;

namespace Registrator.Tests.Jobs.Trends
{
    [Collection("App")]
    public class ChannelTests
    {
        private readonly AppFixture app;

        public ChannelTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// A tile opens its channel: the stored readings give its minimum, maximum and averages, a new
        /// reading reaches its live trend and the figures; a period (a finish before the start is refused) shows
        /// the readings stored in it; its settings open from there; back from it shows the tiles alone.
        /// </summary>
        [Fact]
        public void TileOpensChannel_FiguresFromStoredReadings_LiveAndPeriodTrend_Settings()
        {
            var main = TrendsRig.MainScreen(app);
            TrendsRig.Ensure(app);
            var id = TrendsRig.StatsChannel.Id;
            var number = TrendsRig.StatsChannel.Number;
            TrendsRig.Module.Bank.Holding[TrendsRig.StatsRegister] = 40;
            TrendsRig.WaitReading(app, TrendsRig.StatsChannel, 40);
            var groups = app.IoC.Resolve<IGroupManager>();
            groups.ActualGroup = groups.GetAll().First(g => !g.IsEditable); // "Все", every channel
            var tiles = TrendsRig.ShowTiles(app, main);
            AppFixture.WaitUntil(() => TrendsRig.Shown(tiles.Channels).Any(c => c.Id == id), "the channel's tile");

            var channel = TrendsRig.Next<ChannelViewModel>(app, () => tiles.OnClick(number));
            AppFixture.WaitUntil(() => !channel.IsLoadingData && channel.MaxValue.ShowValue != "----", "channel loaded");
            Assert.Equal(id, channel.Model.Id);
            Assert.Equal(ChartOneChannelDataModel.State.Live, channel.ChartData.DataState);
            var stored = channel.ChartData.GetChannelForCalc().Where(p => !p.IsError).ToList();
            Assert.NotEmpty(stored);
            Assert.All(stored, p => Assert.Equal(40, p.Y));
            Assert.Equal(("40", "40", "40", "40"), (channel.MinValue.ShowValue, channel.MaxValue.ShowValue, channel.AverageDay.ShowValue, channel.AverageHour.ShowValue));
            var drawn = new ConcurrentQueue<NewChartDataInteraction>();
            channel.Interaction.Requested += (s, e) => drawn.Enqueue(e.Value);

            // A new reading: drawn live, and it is the new maximum; the averages take in the earlier 40s.
            var periodEnd = DateTime.Now;
            Thread.Sleep(1500); // the readings are stamped with whole seconds: the next ones come after the period
            TrendsRig.Module.Bank.Holding[TrendsRig.StatsRegister] = 60;
            AppFixture.WaitUntil(() => drawn.Any(d => d.LiveDataChannel?.NewChannelData?.Y == 60), "live point 60 drawn");
            AppFixture.WaitUntil(() => channel.MaxValue.ShowValue == "60", "maximum 60");
            Assert.Equal("40", channel.MinValue.ShowValue);
            Assert.InRange(channel.AverageDay.Value.Data, 40.01, 59.99);
            Assert.InRange(channel.AverageHour.Value.Data, 40.01, 59.99);

            // A period: a finish before the start is refused; the chosen one shows the readings stored in it.
            TrendsRig.Press(channel.OpenFilterCommand);
            var period = app.WaitForShown<DialogDateTimeFilterViewModel>();
            period.StartDate = periodEnd.AddMinutes(-30);
            period.FinishDate = periodEnd.AddMinutes(-40);
            Assert.True(period.ErrorVisibility);
            Assert.False(period.SaveButtonVisibility);
            period.FinishDate = periodEnd;
            Assert.True(period.SaveButtonVisibility);
            period.SaveFilterCommand();
            AppFixture.WaitUntil(() => channel.ChartData.DataState == ChartOneChannelDataModel.State.Archive && !channel.IsLoadingData, "period loaded");
            var archive = channel.ChartData.Data.Channel.Where(p => !p.IsError).ToList();
            Assert.NotEmpty(archive);
            Assert.All(archive, p => Assert.Equal(40, p.Y));
            TrendsRig.Press(channel.PlayCommand);
            Assert.Equal(ChartOneChannelDataModel.State.Live, channel.ChartData.DataState);

            // Its settings.
            var settings = TrendsRig.Next<ChannelEditViewModel>(app, () => TrendsRig.Press(channel.OpenSettingCommand));
            AppFixture.WaitUntil(() => settings.Model?.Id == id, "channel settings loaded");
            Assert.Equal(TrendsRig.StatsChannel.Name, settings.Model.Name.Value);
            var back = TrendsRig.Next<ChannelViewModel>(app, () => TrendsRig.Press(settings.BackCommand));
            Assert.Equal(id, back.Model.Id);
            TrendsRig.Next<ChannelsViewModel>(app, () => TrendsRig.Press(back.BackCommand));
            Assert.IsType<ChannelsViewModel>(Assert.Single(app.MainContent(main)));
        }
    }
}
