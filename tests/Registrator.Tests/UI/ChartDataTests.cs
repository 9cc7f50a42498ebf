/*
 * Checks the trend data model through its three outputs: stored readings for the live view, polled
 * values added to it, and an archive period. Each result reports the ChartState that tells the
 * view which payload to read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Registrator.Core;
using Registrator.Core.Models;
using Registrator.UI.Interactions;
using Registrator.UI.Models;
using Xunit;

namespace Registrator.Tests.UI
{
    /// <summary>
    /// The trend screen's data model turns stored and polled readings into what the trend view
    /// draws: it switches on ChartState and reads the payload of that state.
    /// </summary>
    public class ChartDataTests
    {
        /// <summary>
        /// Builds one reading per minute starting at from, so values 5 and 6 become readings at
        /// from and at from plus one minute.
        /// </summary>
        private static HistoryData History(DateTime from, params double[] values) => new HistoryData
        {
            Data = values.Select((v, i) => new ChannelData(from.AddMinutes(i), v, 0)).ToList()
        };

        [Fact]
        public async Task Stored_readings_create_the_chart_of_the_group_and_each_poll_adds_one_point_per_channel()
        {
            // The model is given channels 1 and 2 as its group.
            var chart = new ChartDataModel(new List<int> { 1, 2 }, new GraphSettings(false, 0, 100, 0));
            var from = DateTime.Now.AddMinutes(-10);

            // Channel 3 is offered too but lies outside the group, so it has to be left out of the
            // result.
            var created = await chart.LoadActualData(new Dictionary<byte, HistoryData>
            {
                [1] = History(from, 5, 6), [2] = History(from, 50, 60), [3] = History(from, 500),
            });

            Assert.Equal(ChartState.CreateChart, created.ChartState);
            Assert.Equal(new byte[] { 1, 2 }, created.ActualChannelData.Keys.OrderBy(k => k));
            // Channel 2's values come through in their stored order.
            Assert.Equal(new[] { 50.0, 60.0 }, created.ActualChannelData[2].Select(p => p.Value));

            var polled = new Channel(new AlarmWarningSettings(0, 0, 0, 0, false, false, false, false))
            {
                Number = 1, UpdateTime = DateTime.Now, DValue = 7,
            };
            // A single polled channel yields exactly one new point, keyed by its number 1 and
            // carrying its DValue of 7.
            var live = chart.AddLiveData(new[] { polled });

            Assert.Equal(ChartState.UpdateChart, live.ChartState);
            Assert.False(live.LiveChannelData.IsFilter);
            Assert.Equal(7, Assert.Single(live.LiveChannelData.NewData).Value.Value);
            Assert.Equal(1, live.LiveChannelData.NewData.Keys.Single());
        }

        [Fact]
        public async Task Archive_readings_come_with_the_chosen_period()
        {
            var chart = new ChartDataModel(new List<int> { 4 }, new GraphSettings(false, 0, 100, 0));
            var begin = new DateTime(2024, 3, 1);
            // The period is set on the model before loading, and the result carries it back as
            // Start and End.
            chart.ArchiveBeginDate = begin;
            chart.ArchiveEndDate = begin.AddDays(1);

            var archive = await chart.LoadArchiveData(new Dictionary<byte, HistoryData> { [4] = History(begin.AddHours(1), 1, 2, 3) });

            Assert.Equal(ChartState.ArchiveChart, archive.ChartState);
            Assert.Equal(begin, archive.ArchiveChannelData.Start);
            Assert.Equal(begin.AddDays(1), archive.ArchiveChannelData.End);
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, archive.ArchiveChannelData.ChannelData[4].Select(p => p.Value));
        }
    }
}
