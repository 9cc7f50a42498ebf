/*
 * Checks the live channel tiles against one Modbus TCP module that the constructor registers with
 * a scaled holding register parameter and an input register parameter. The single test adds a
 * channel on each, opens the tiles of the non-editable group, and waits for the formatted values.
 * It then changes a register and stops the slave, waiting each time for the tile to follow. Tile
 * reads the tile list while polling updates it from another thread, retrying when the copy fails.
 * WaitTile repeats that read until a condition holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModbusDevice;
using Registrator.Core;
using Registrator.Core.Communication;
using Registrator.Tests.Start;
using Registrator.UI.Models;
using Registrator.UI.ViewModels;
using Xunit;
using DataType = Registrator.Core.Common.DataType;

namespace Registrator.Tests.Jobs.Measuring
{
    /// <summary>The live channel tiles of the current group (Channels).</summary>
    [Collection("App")]
    public class LiveTileTests : IDisposable
    {
        private readonly AppFixture app;
        /// <summary>
        /// Holding register 0 holds 1234, which reads as "123.4" through the multiplier 0.1 at
        /// precision 1.
        /// </summary>
        private readonly Slave module = MeasuringSetup.StartModule((0, 1234));
        private readonly int moduleId;

        public LiveTileTests(AppFixture app)
        {
            this.app = app;
            // -10 stored as its 16-bit pattern. Read as Int16 it is -10 again, and with multiplier
            // 0.5 at precision 2 it shows "-5.00".
            module.Bank.Input[10] = unchecked((ushort)-10);
            // Polling every second lets the tiles follow changes within the fixture's wait.
            MeasuringSetup.PollEverySecond(app);
            moduleId = MeasuringSetup.AddModule(app, module, MeasuringSetup.UniqueName("Плитки"),
                MeasuringSetup.Holding("Давление", 0, DataType.Uint16, precision: 1, multiplier: 0.1),
                new ModbusParameter("Температура", 10, new Dictionary<string, string> { { "ru-RU", "Температура" } }, DataType.Int16,
                    ModbusReadFunction.ReadInputRegisters, ModbusWriteFunction.None,
                    MiscUtil.Conversion.Endianness.BigEndian, MiscUtil.Conversion.Endianness.BigEndian, false, 0, 2, 0.5));
        }

        public void Dispose()
        {
            MeasuringSetup.RemoveModule(app, moduleId);
            module.Dispose();
        }

        /// <summary>
        /// The tiles show the module's registers with the parameter's multiplier and precision (a holding and an
        /// input register), follow a changed register, and show the connection error once the module stops answering.
        /// </summary>
        [Fact]
        public void Tiles_ShowTheModulesValues_FollowARegister_AndShowTheConnectionError()
        {
            var pressure = MeasuringSetup.AddChannel(app, moduleId, "Давление", MeasuringSetup.UniqueName("Давл"));
            var temperature = MeasuringSetup.AddChannel(app, moduleId, "Температура", MeasuringSetup.UniqueName("Темп"));
            var tiles = ShowTiles();

            WaitTile(tiles, pressure.Id, t => t.Value == "123.4" && !t.CommunicationErrors, "123.4");
            WaitTile(tiles, temperature.Id, t => t.Value == "-5.00" && !t.CommunicationErrors, "-5.00");
            Assert.Equal(pressure.Name, Tile(tiles, pressure.Id).Name);

            module.Bank.Holding[0] = 500;
            WaitTile(tiles, pressure.Id, t => t.Value == "50.0", "50.0 after the register changed");

            // Once the slave stops answering, the tile shows the error flag and "----" instead of
            // a value.
            module.Stop();
            WaitTile(tiles, pressure.Id, t => t.CommunicationErrors && t.Value == "----", "the connection error");
        }

        /// <summary>The tiles screen of the group of all channels, loaded now (a tile shows the channels there when it is opened).</summary>
        private ChannelsViewModel ShowTiles()
        {
            var main = app.MainAsAdmin();
            AppFixture.Tap(main.OpenChannelsSettingCommand);
            app.WaitForShown<ChannelsSettingViewModel>().BackCommand.Execute();
            // The main screen may be showing trends instead of tiles, so the screen type is
            // switched.
            if (app.ShownViewModels.OfType<TrendChannelsViewModel>().Any())
            {
                AppFixture.Tap(main.ChangeScreenTypeCommand);
            }

            var tiles = app.WaitForShown<ChannelsViewModel>(vm => !vm.IsLoadingData);
            // Only a non-editable group is taken to hold all channels. An editable current group
            // is swapped for the first non-editable one.
            if (app.IoC.Resolve<IGroupManager>().ActualGroup.IsEditable)
            {
                AppFixture.Tap(tiles.SelectGroupCommand);
                var groups = app.WaitForShown<DialogGroupsViewModel>();
                groups.Groups.First(g => !g.IsEditable).SelectCommand();
            }

            return tiles;
        }

        private static ChannelModel Tile(ChannelsViewModel tiles, int channelId)
        {
            // The polling updates the tiles on its own thread.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    // Null entries are skipped.
                    return tiles.Channels.ToArray().FirstOrDefault(t => t != null && t.Id == channelId);
                }
                catch (Exception e) when ((e is ArgumentException || e is InvalidOperationException) && attempt < 10)
                {
                }
            }
        }

        private static void WaitTile(ChannelsViewModel tiles, int channelId, Func<ChannelModel, bool> condition, string what)
            => AppFixture.WaitUntil(() => Tile(tiles, channelId) is ChannelModel tile && condition(tile), $"tile {channelId}: {what}");
    }
}
