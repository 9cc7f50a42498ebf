/*
 * Drives the output-module screens end to end through their view models against the running app. A
 * relay module is added on a local Modbus TCP slave, one of its outputs is renamed and another
 * deleted, and then the module itself is deleted. Each saved state is checked through
 * IManagmentFacade. Each test instance starts its own slave and uses a unique module name. Dispose
 * removes any module still carrying that name and then stops the slave, so a test that fails
 * half-way leaves nothing behind.
 */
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
    /// <summary>Output (relay) modules and their outputs (ModulesOutputSetting, ModuleOutputEdit, LightParamEdit).</summary>
    [Collection("App")]
    public class OutputModuleTests : IDisposable
    {
        private readonly AppFixture app;
        /// <summary>
        /// Holding registers 0 to 3 back the four relay outputs, with output N at register N-1,
        /// matching the addresses expected below.
        /// </summary>
        private readonly Slave module = MeasuringSetup.StartModule((0, 0), (1, 0), (2, 0), (3, 0));
        /// <summary>
        /// The random suffix keeps the name unique in the shared app, which Dispose relies on when
        /// it removes modules by name prefix.
        /// </summary>
        private readonly string name = MeasuringSetup.UniqueName("Реле");

        public OutputModuleTests(AppFixture app)
        {
            this.app = app;
        }

        public void Dispose()
        {
            // After a passing run the module is already deleted, so no name matches and nothing is
            // removed. Modules are removed before the slave stops.
            MeasuringSetup.RemoveModules(app, name);
            module.Dispose();
        }

        /// <summary>
        /// A relay module over Modbus TCP at the stand-in comes with its four outputs (an empty name is refused);
        /// an output is renamed (an empty name is refused) and another deleted, the module keeping its timeout, and the module is deleted.
        /// </summary>
        [Fact]
        public void RelayModule_AddedWithItsOutputs_OutputsEditedAndDeleted_ModuleDeleted()
        {
            var main = app.MainAsAdmin();
            AppFixture.Tap(main.OpenOutputModulesSettingCommand);
            var list = app.WaitForShown<ModulesOutputSettingViewModel>();
            list.AddNewModuleCommand.Execute();
            // The predicate picks the add page (IsEditPage false), which arrives with the relay
            // template and its four outputs.
            var edit = app.WaitForShown<ModuleOutputEditViewModel>(vm => !vm.IsEditPage);
            Assert.Equal("relay", edit.TemplateItems.SelectedItem.Value.Code);
            Assert.Equal(new[] { "Реле 1 0", "Реле 2 1", "Реле 3 2", "Реле 4 3" }, edit.Parameters.Select(p => $"{p.Name} {p.Address}"));

            edit.OpenExtendSetting.Execute();
            var dialog = app.WaitForShown<ModuleDialogViewModel>();
            dialog.DialogModel.SelectedProtocol = dialog.DialogModel.ProtocolItems.Single(p => p.Protocol == Protocol.ModbusTCP);
            dialog.DialogModel.NetworkAddress.Value = "127.0.0.1";
            dialog.DialogModel.Port.Value = (uint)module.Port;
            // This timeout is later expected as both the read and the write timeout, and it must
            // still hold after the outputs are edited.
            dialog.DialogModel.TimeOut.Value = 500;
            dialog.SaveCommand.Execute();
            AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(dialog), "communication dialog closed");

            // No name yet: refused.
            edit.SaveCommand.Execute();
            // The refused save shows a message dialog and a length error on Name. ButtonClick
            // closes the dialog, and the facade confirms that nothing was stored.
            var message = app.WaitForShown<MessageDialogViewModel>();
            Assert.Equal("Не все поля заполнены корректно", message.Message);
            Assert.Equal("Недопустимая длина", edit.Name.ErrorMessage);
            message.ButtonClick();
            Assert.DoesNotContain(app.IoC.Resolve<IManagmentFacade>().GetDevices(DeviceFilter.Output).Data, d => d.Name == name);

            edit.Name.Value = name;
            AppFixture.Tap(edit.SaveCommand);
            list = app.WaitForShown<ModulesOutputSettingViewModel>(vm => vm.ModelsSetting.Any(m => m.Name == name));
            Assert.Equal("ModbusTCP", list.ModelsSetting.Single(m => m.Name == name).Interface);
            var saved = app.IoC.Resolve<IManagmentFacade>().GetDevices(DeviceFilter.Output).Data.Single(d => d.Name == name);
            Assert.Equal(("127.0.0.1", (uint)module.Port, 500u), (saved.TcpAddress, saved.TcpPort, saved.ReadTimeout));

            // Output 1 renamed (an empty name refused first).
            list.ModelsSetting.Single(m => m.Name == name).EditModule();
            // Count == 4 waits until the edit page has loaded the saved outputs, not just opened.
            edit = app.WaitForShown<ModuleOutputEditViewModel>(vm => vm.IsEditPage && vm.Parameters.Count == 4);
            edit.Parameters.Single(p => p.Name == "Реле 1").EditParam();
            var output = app.WaitForShown<LightParamEditViewModel>(vm => vm.Name.Value == "Реле 1");
            output.Name.Value = "";
            output.SaveCommand.Execute();
            Assert.Equal("Недопустимая длина", output.Name.ErrorMessage);
            // After the refused save, the same output editor is still the one shown, so a bad name
            // does not close it.
            Assert.Same(output, app.WaitForShown<LightParamEditViewModel>());
            output.Name.Value = "Насос";
            AppFixture.Tap(output.SaveCommand);
            edit = app.WaitForShown<ModuleOutputEditViewModel>(vm => vm.Parameters.Any(p => p.Name == "Насос"));

            // Output 4 deleted, after the question.
            edit.Parameters.Single(p => p.Name == "Реле 4").EditParam();
            output = app.WaitForShown<LightParamEditViewModel>(vm => vm.Name.Value == "Реле 4");
            output.DeleteCommand.Execute();
            var question = app.WaitForShown<QuestionDialogViewModel>();
            Assert.Equal("Удалить параметр?", question.Model.Message);
            question.PositiveClick();
            edit = app.WaitForShown<ModuleOutputEditViewModel>(vm => vm.Parameters.Count == 3);
            // The remaining outputs keep their addresses: the renamed output stays at 0 and
            // outputs 2 and 3 stay at 1 and 2, with nothing renumbered.
            Assert.Equal(new[] { "Насос 0", "Реле 2 1", "Реле 3 2" }, edit.Parameters.Select(p => $"{p.Name} {p.Address}"));
            edit.SaveCommand.Execute();
            list = app.WaitForShown<ModulesOutputSettingViewModel>(vm => vm.ModelsSetting.Any(m => m.Name == name));
            saved = app.IoC.Resolve<IManagmentFacade>().GetDevices(DeviceFilter.Output).Data.Single(d => d.Name == name);
            // Re-saving after the output edits keeps the port and both timeouts at 500.
            Assert.Equal(((uint)module.Port, 500u, 500u), (saved.TcpPort, saved.ReadTimeout, saved.WriteTimeout));

            // The module deleted, after the question.
            list.ModelsSetting.Single(m => m.Name == name).EditModule();
            edit = app.WaitForShown<ModuleOutputEditViewModel>(vm => vm.IsEditPage && vm.Name.Value == name);
            edit.DeleteCommand.Execute();
            question = app.WaitForShown<QuestionDialogViewModel>();
            Assert.Equal("Удалить устройство?", question.Model.Message);
            question.PositiveClick();
            // The wait ends once the reloaded list no longer holds the name, and the facade then
            // confirms the module is gone from storage.
            list = app.WaitForShown<ModulesOutputSettingViewModel>(vm => vm.ModelsSetting.All(m => m.Name != name));
            Assert.DoesNotContain(app.IoC.Resolve<IManagmentFacade>().GetDevices(DeviceFilter.Output).Data, d => d.Name == name);

            // Back from the list must lead to ChannelsViewModel, which the wait confirms.
            list.BackCommand.Execute();
            app.WaitForShown<ChannelsViewModel>();
        }
    }
}
