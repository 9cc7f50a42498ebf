using System;
using System.IO;
using System.Linq;
using Registrator.Core.EventLog;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using Xunit;

namespace Registrator.Tests.Core
{
    public class JournalTests : IDisposable
    {
        private readonly string root = Directory.CreateTempSubdirectory("corejournal").FullName;
        private readonly EventDataDbManager db;

        public JournalTests()
        {
            db = new EventDataDbManager(Path.Combine(root, "events_data.db"));
            db.Open();
        }

        public void Dispose()
        {
            db.Close();
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Days before the last two come from their archives, which hold the events the database still keeps for
        /// them: each event is listed once, the last archived day too, though the period starts later in the day
        /// than midnight.
        /// </summary>
        [Fact]
        public void A_period_before_the_last_two_days_lists_each_event_once_from_archive_and_database()
        {
            var times = new[] { -4, -3, -1 }.Select(d => DateTime.Today.AddDays(d).AddHours(9)).ToArray();
            foreach (var time in times)
                Assert.False(db.Create(new EventData(0, 0, time.Ticks, $"event {time:dd.MM}", 0, 0, "admin")).IsError);
            var usb = new TestUsbFacade
            {
                ArchivedEvents = day => db.GetAll(day.Ticks, day.AddDays(1).Ticks).Data.Select(EventLogger.ToBlModel).ToList()
            };

            var log = new StoreEventLog(db, usb).GetLog(null, DateTime.Today.AddDays(-4).AddHours(8), DateTime.Now, default).Result;

            Assert.False(log.IsError, log.Message);
            Assert.Equal(times.Select(t => $"event {t:dd.MM}"), log.Data.Select(e => e.Message));
        }
    }
}
