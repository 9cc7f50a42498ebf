using System;
using System.Linq;
using ModbusDevice;
using Registrator.Core;
using Registrator.Core.Models;
using Registrator.Tests.Start;
using Registrator.UI.ViewModels;
using Xunit;

namespace Registrator.Tests.Jobs.Measuring
{
    /// <summary>Relays of a channel, rules that switch outputs, written to the module over Modbus (RelaysSetting, RelayEdit).</summary>
    [Collection("App")]
    public class RelayTests : IDisposable
    {
        private readonly AppFixture app;
        private readonly Slave sensor = MeasuringSetup.StartModule((0, 10));
        private readonly Slave relayModule = MeasuringSetup.StartModule((0, 7), (1, 7), (2, 7), (3, 7));
        private readonly string relayName = MeasuringSetup.UniqueName("Реле");
        private readonly string emptyName = MeasuringSetup.UniqueName("Без выходов");
        private readonly int sensorId;
        private readonly int relayId;
        private readonly int emptyId;
        private readonly Channel channel;

        public RelayTests(AppFixture app)
        {
            this.app = app;
            MeasuringSetup.PollEverySecond(app);
            sensorId = MeasuringSetup.AddModule(app, sensor, MeasuringSetup.UniqueName("Датчик"), MeasuringSetup.Holding("Уровень", 0));
            channel = MeasuringSetup.AddChannel(app, sensorId, "Уровень", MeasuringSetup.UniqueName("Уровень"));
            relayId = MeasuringSetup.AddRelayModule(app, relayModule, relayName);
            // A relay module whose outputs were all deleted.
            emptyId = MeasuringSetup.AddRelayModule(app, sensor, emptyName, outputs: 0);
        }

        public void Dispose()
        {
            var relays = app.IoC.Resolve<IRelayManagmentFacade>();
            foreach (var relay in relays.GetRelaysByChannel(channel.Id).ToList())
            {
                relays.DeleteRelay(relay.Id);
            }

            MeasuringSetup.RemoveModule(app, sensorId);
            MeasuringSetup.RemoveModule(app, relayId);
            MeasuringSetup.RemoveModule(app, emptyId);
            sensor.Dispose();
            relayModule.Dispose();
        }

        /// <summary>
        /// From the channel's screen a rule "value above 50" on output 1 of a relay module is added (a module with no
        /// free output is refused); the relay module gets the output written off (FC16) while the value is 10, on
        /// when it rises to 80, and off again when it falls.
        /// </summary>
        [Fact]
        public void ChannelRule_SwitchesTheOutput_WrittenToTheRelayModule()
        {
            var main = app.MainAsAdmin();
            AppFixture.Tap(main.OpenChannelsSettingCommand);
            var channels = app.WaitForShown<ChannelsSettingViewModel>(vm => vm.ChannelsSetting.Any(c => c.Id == channel.Id));
            channels.ChannelsSetting.Single(c => c.Id == channel.Id).EditModule();
            var channelEdit = app.WaitForShown<ChannelEditViewModel>(vm => vm.IsEditPage && vm.Model.Id == channel.Id);
            channelEdit.OpenRelaysSettingCommand.Execute();
            var relays = app.WaitForShown<RelaysSettingViewModel>();
            Assert.Empty(relays.RelaysItems);
            Assert.True(relays.CanAddRelay);
            relays.CreateNewRelayCommand.Execute();
            var edit = app.WaitForShown<RelayEditViewModel>(vm => !vm.IsEditPage);

            // The module with no free output: nothing to switch, refused.
            Pick(edit.DeviceItems.OpenDialog, "Модуль", emptyName);
            Assert.False(edit.RelayOutputItems.SelectedItem.Validate());
            edit.SaveCommand.Execute();
            var message = app.WaitForShown<MessageDialogViewModel>();
            Assert.Equal("Не все поля корректны", message.Message);
            message.ButtonClick();
            Assert.Empty(app.IoC.Resolve<IRelayManagmentFacade>().GetRelaysByChannel(channel.Id));

            Pick(edit.DeviceItems.OpenDialog, "Модуль", relayName);
            Pick(edit.RelayOutputItems.OpenDialog, "Выход", "Реле 1");
            Pick(edit.OperatorItems.OpenDialog, "Оператор", nameof(Compare.More));
            Pick(edit.RangeSourceItems.OpenDialog, "Значение порога", nameof(RangeSource.StaticValue));
            Assert.True(edit.RangeValueEnable);
            edit.RangeValue = 50;
            AppFixture.Tap(edit.SaveCommand);
            relays = app.WaitForShown<RelaysSettingViewModel>(vm => vm.RelaysItems.Count == 1);
            var row = relays.RelaysItems.Single();
            Assert.Equal((relayName, "Реле 1"), (row.Name, row.ParameterCode));

            // The relay module receives the output's state (FC16), following the channel's value.
            AppFixture.WaitUntil(() => relayModule.Bank.Holding[0] == 0, "output 1 written off (value 10)");
            sensor.Bank.Holding[0] = 80;
            AppFixture.WaitUntil(() => relayModule.Bank.Holding[0] == 1, "output 1 written on (value 80)");
            sensor.Bank.Holding[0] = 20;
            AppFixture.WaitUntil(() => relayModule.Bank.Holding[0] == 0, "output 1 written off (value 20)");
            Assert.Equal(new ushort[] { 7, 7, 7 }, new[] { relayModule.Bank.Holding[1], relayModule.Bank.Holding[2], relayModule.Bank.Holding[3] });

            // Back on the channel's screen, its relay row names the output.
            relays.BackCommand.Execute();
            channelEdit = app.WaitForShown<ChannelEditViewModel>(vm => vm.Model?.Id == channel.Id);
            Assert.Equal((relayName, "Реле 1"), (channelEdit.ChannelRelays[0].Type, channelEdit.ChannelRelays[0].Output));
            channelEdit.CancelCommand.Execute();
            app.WaitForShown<ChannelsSettingViewModel>().BackCommand.Execute();
            app.WaitForShown<ChannelsViewModel>();
        }

        /// <summary>Opens a spinner's list and picks the entry shown with that text.</summary>
        private void Pick(MvvmCross.Commands.IMvxCommand openDialog, string header, string text)
        {
            AppFixture.Tap(openDialog);
            var spinner = app.WaitForShown<DialogSpinnerViewModel>(vm => vm.HeaderDialog == header);
            spinner.OnClick(spinner.Items.Single(i => i.Value == text).Number);
            AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(spinner), header + " list closed");
        }
    }
}
