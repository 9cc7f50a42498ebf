/*
 * Runs the data stores against database files in a temporary folder that each test instance
 * creates and deletes on Dispose. A shared generic helper drives each configuration store through
 * open, create, read, edit, read, remove and close. It compares items by their JSON form, so every
 * serialized property must come back unchanged. A second test fills the readings store for two
 * channels, reads a half-open time window of one channel, then shifts every reading by two hours
 * and checks that the window moves with it.
 */
using System;
using System.IO;
using System.Linq;
using Jalmenex.Base.Db;
using Newtonsoft.Json;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using Xunit;

namespace Registrator.Tests.DAL
{
    public class DbStoreTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, and Dispose
        /// removes it with every database file in it.
        /// </summary>
        private readonly string root = Directory.CreateTempSubdirectory("dal-db").FullName;

        public void Dispose() => Directory.Delete(root, true);

        /// <summary>
        /// Puts a file name inside this test's folder, so stores never share a path between tests.
        /// </summary>
        private string Db(string name) => Path.Combine(root, name);

        /// <summary>Creates, edits and removes one item and checks what the store gives back each time.</summary>
        private static void KeepsCreatedEditedRemoved<T>(IDbManager<T, int> store, T item, Action<T> edit) where T : IBaseData<int>
        {
            // The helper opens the store itself and closes it at the end, so callers pass it
            // unopened.
            Assert.False(store.Open().IsError);
            var created = store.Create(item);
            Assert.False(created.IsError, created.Message);
            // created.Data is the key the store assigned. Comparing JSON rather than references
            // catches any field the store drops or alters.
            Assert.Equal(JsonConvert.SerializeObject(item), JsonConvert.SerializeObject(store.Get(created.Data).Data));

            // The edit changes the same object that was created, so it keeps its key and Edit
            // updates that stored row.
            edit(item);
            Assert.False(store.Edit(item).IsError);
            Assert.Equal(JsonConvert.SerializeObject(item), JsonConvert.SerializeObject(store.Get(created.Data).Data));
            // Edit must update in place: there is still exactly one row, not a second one.
            Assert.Single(store.GetAll().Data);

            // Remove returns the number of rows deleted, 1 here. After that, Get on the key
            // reports an error rather than empty data.
            Assert.Equal(1, store.Remove(created.Data).Data);
            Assert.True(store.Get(created.Data).IsError);
            Assert.Empty(store.GetAll().Data);
            store.Close();
        }

        [Fact]
        public void Devices_channels_relays_and_users_keep_what_is_created_edited_and_removed()
        {
            // Each store writes its own file. The lambdas cast to the concrete class to change one
            // property, for example the TCP port from 502 to 1502.
            KeepsCreatedEditedRemoved<IDeviceConfData>(new DeviceDbManager(Db("device.db")),
                new DeviceConfData(4, "module", "127.0.0.1", 502, 0, 0, "tmpl", 1, 9600, 0, 1000, 1000, true, 100),
                it => ((DeviceConfData)it).TcpPort = 1502);
            KeepsCreatedEditedRemoved<IChannelConfData>(new ChannelDbManager(Db("channel.db")),
                new ChannelConfData(7, 3, "T1", 4, "°C", "value", 100, -5, 50, 0, 40, "#ff0000", true, 3),
                it => ((ChannelConfData)it).AlarmMaxLevel = 60.5);
            KeepsCreatedEditedRemoved<IRelayConfData>(new RelayDbManager(Db("relay.db")),
                new RelayConfData(2, 7, 4, 1, "value > 10", "relay1", 16),
                it => ((RelayConfData)it).Expression = "value < 3");
            KeepsCreatedEditedRemoved<IUserData>(new UserDbManager(Db("users.db")),
                new UserData("oper", "Ivan", "Petrov", "secret", 5),
                it => ((UserData)it).Access = 7);
        }

        [Fact]
        public void Readings_come_back_by_channel_and_period_and_move_with_a_time_shift()
        {
            // The store is built with isOpened: true and never given Open; Create is called
            // straight away.
            var store = new DataDbManager(Db("data.db"), isOpened: true);
            var start = DateTime.Today.AddDays(-1).AddHours(10);
            for (var i = 0; i < 6; i++)
            {
                // Six readings one minute apart per channel: channel 1 has values 0.5 to 5.5 and
                // status 0, channel 2 has values 100 to 105 and status 0 to 5.
                Assert.False(store.Create(new ChannelData(1, start.AddMinutes(i).Ticks, i + 0.5, (short)0)).IsError);
                Assert.False(store.Create(new ChannelData(2, start.AddMinutes(i).Ticks, 100.0 + i, (short)i)).IsError);
            }

            // [start + 1 min, start + 4 min) of channel 1
            var from = start.AddMinutes(1).Ticks;
            var to = start.AddMinutes(4).Ticks;
            // The window is half-open. Minutes 1, 2 and 3 (values 1.5, 2.5, 3.5) are returned;
            // minute 4 (value 4.5) is excluded, and channel 2 rows are filtered out.
            var period = store.GetAll(1, from, to).Data.ToList();
            Assert.Equal(new[] { 1.5, 2.5, 3.5 }, period.Select(it => it.Value));
            Assert.All(period, it => Assert.Equal(1, it.ChannelId));
            Assert.Equal(new[] { from, start.AddMinutes(2).Ticks, start.AddMinutes(3).Ticks }, period.Select(it => it.DateTime));

            var shift = TimeSpan.FromHours(2);
            // Two hours is 72,000,000,000 ticks. After the shift the old window is empty, and the
            // same window moved by that many ticks returns the same three values.
            Assert.False(store.ShiftAllByTime(shift).IsError);
            Assert.Empty(store.GetAll(1, from, to).Data);
            var shifted = store.GetAll(1, from + shift.Ticks, to + shift.Ticks).Data.ToList();
            Assert.Equal(new[] { 1.5, 2.5, 3.5 }, shifted.Select(it => it.Value));
            Assert.Equal(period.Select(it => it.DateTime + shift.Ticks), shifted.Select(it => it.DateTime));
            // Channel 2 was shifted too: all six of its readings fall between start + 2 h and
            // start + 3 h.
            Assert.Equal(6, store.GetAll(2, start.Ticks + shift.Ticks, start.AddHours(1).Ticks + shift.Ticks).Data.Count());
            store.Close();
        }
    }
}
