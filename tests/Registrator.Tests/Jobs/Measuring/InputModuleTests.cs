/*
 * Drives the input module screens through their view models. The tests use a Modbus slave on a
 * free local TCP port, plus a second slave reached over RTU through a USB-serial adapter. One test
 * adds, edits and deletes a module with hand-entered parameters, checking the field errors on
 * invalid input. Another imports parameters from spreadsheet files that WriteSheet puts on an
 * inserted stick and that OpenFile picks in the file explorer. It then reads live values through
 * channels added by MeasuringSetup. WaitReading confirms a value by listening to the facade's
 * channel update event until one polling cycle reports it without error. Dispose deletes every
 * module whose name starts with the test's name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ModbusDevice;
using Registrator.Core;
using Registrator.Core.Common;
using Registrator.Core.Communication;
using Registrator.Core.Models;
using Registrator.Core.Models.Managment;
using Registrator.UI.Models;
using Registrator.Tests.Start;
using Registrator.UI.ViewModels;
using Xunit;

namespace Registrator.Tests.Jobs.Measuring
{
    /// <summary>Input modules (ModulesInputSetting, ModuleInputEdit, ModuleDialog, ParamEdit, DialogFileExplorer).</summary>
    [Collection("App")]
    public class InputModuleTests : IDisposable
    {
        private readonly AppFixture app;
        /// <summary>
        /// Holding register 0 holds 1234. The import test overwrites it.
        /// </summary>
        private readonly Slave module = MeasuringSetup.StartModule((0, 1234));
        /// <summary>
        /// A unique prefix, so Dispose can find this test's modules even after one is renamed to
        /// name + "-2".
        /// </summary>
        private readonly string name = MeasuringSetup.UniqueName("Ввод");

        public InputModuleTests(AppFixture app)
        {
            this.app = app;
        }

        public void Dispose()
        {
            // Modules are removed by prefix, because a test may fail before it learns the id, or
            // after renaming.
            MeasuringSetup.RemoveModules(app, name);
            module.Dispose();
        }

        /// <summary>
        /// A `user` module over Modbus TCP at the stand-in's address and port, with a holding and an input register
        /// parameter, is added (a wrong port and an empty parameter name are refused with the field's error), its
        /// parameter and name are edited, and it is deleted.
        /// </summary>
        [Fact]
        public void UserModuleOverTcp_AddedWithParameters_EditedAndDeleted()
        {
            var main = app.MainAsAdmin();
            AppFixture.Tap(main.OpenInputModulesSettingCommand);
            var list = app.WaitForShown<ModulesInputSettingViewModel>();

            list.AddNewModuleCommand.Execute();
            var edit = app.WaitForShown<ModuleInputEditViewModel>();
            // A new module starts on the user template, whose parameters are entered by hand.
            Assert.Equal("user", edit.TemplateItems.SelectedItem.Value.Code);
            edit.Name.Value = name;

            // A holding register parameter; first with no name and a register address out of range.
            edit.AddNewParam.Execute();
            var param = app.WaitForShown<ParamEditViewModel>();
            // 70000 does not fit a 16-bit Modbus register address, and the name is still empty, so
            // both fields must show an error.
            param.Address.Value = 70000;
            param.SaveCommand.Execute();
            Assert.Equal("Недопустимая длина", param.Name.ErrorMessage);
            Assert.Equal("Недопустимое значение", param.Address.ErrorMessage);
            // The refused save leaves the same parameter screen open.
            Assert.Same(param, app.WaitForShown<ParamEditViewModel>());
            param.Name.Value = "Давление";
            param.Address.Value = 0;
            param.ModbusItems.SelectedItem = param.ModbusItems.Items.Single(i => i.Value == UiModbusFunction.ReadHoldingRegisters);
            param.FormatDataItems.SelectedItem = param.FormatDataItems.Items.Single(i => i.Value == DataType.Uint16);
            param.Precision.Value = 1;
            param.Multiplier.Value = 0.1;
            // Tap is used for this save, while the second parameter's save below is a plain
            // Execute().
            AppFixture.Tap(param.SaveCommand);
            edit = app.WaitForShown<ModuleInputEditViewModel>(vm => vm.Parameters.Count == 1);

            edit.AddNewParam.Execute();
            param = app.WaitForShown<ParamEditViewModel>();
            param.Name.Value = "Температура";
            param.Address.Value = 10;
            param.ModbusItems.SelectedItem = param.ModbusItems.Items.Single(i => i.Value == UiModbusFunction.ReadInputRegisters);
            param.FormatDataItems.SelectedItem = param.FormatDataItems.Items.Single(i => i.Value == DataType.Int16);
            // Precision and multiplier are left alone, so the expected row shows their defaults 0
            // and 1.
            param.SaveCommand.Execute();
            edit = app.WaitForShown<ModuleInputEditViewModel>(vm => vm.Parameters.Count == 2);
            // ReadFunction shows the Modbus function code: 3 reads holding registers, 4 reads
            // input registers.
            Assert.Equal(new[] { "Давление 0 3 Uint16 1 0.1", "Температура 10 4 Int16 0 1" },
                edit.Parameters.Select(p => $"{p.Name} {p.Address} {p.ReadFunction} {p.DataType} {p.Precision} {p.Multiplier}"));

            // Communication: Modbus TCP at the stand-in; a port over the screen's limit is refused first.
            edit.OpenExtendSetting.Execute();
            var dialog = app.WaitForShown<ModuleDialogViewModel>();
            dialog.DialogModel.SelectedProtocol = dialog.DialogModel.ProtocolItems.Single(p => p.Protocol == Protocol.ModbusTCP);
            dialog.DialogModel.NetworkAddress.Value = "127.0.0.1";
            // 65000 is above the port range the module screen accepts, so the dialog must stay
            // open with the error.
            dialog.DialogModel.Port.Value = 65000;
            dialog.SaveCommand.Execute();
            Assert.Equal("Недопустимое значение", dialog.DialogModel.Port.ErrorMessage);
            Assert.Contains(dialog, app.ShownViewModels);
            // The slave's real port. MeasuringSetup starts every slave between 2000 and 10000,
            // inside the accepted range.
            dialog.DialogModel.Port.Value = (uint)module.Port;
            AppFixture.Tap(dialog.SaveCommand);
            AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(dialog), "communication dialog closed");

            edit.SaveCommand.Execute();
            list = app.WaitForShown<ModulesInputSettingViewModel>(vm => vm.ModelsSetting.Any(m => m.Name == name));
            var row = list.ModelsSetting.Single(m => m.Name == name);
            // The unit address is not set in the dialog, so the list shows it as 1.
            Assert.Equal(("ModbusTCP", "1"), (row.Interface, row.Address));

            // Edit: the module screen shows what was saved; the multiplier of a parameter and the name change.
            row.EditModule();
            edit = app.WaitForShown<ModuleInputEditViewModel>(vm => vm.IsEditPage && vm.Parameters.Count == 2);
            Assert.Equal(name, edit.Name.Value);
            edit.Parameters.Single(p => p.Name == "Давление").EditParam();
            param = app.WaitForShown<ParamEditViewModel>(vm => vm.Name.Value == "Давление");
            Assert.Equal((0, 1, 0.1), (param.Address.Value, param.Precision.Value, param.Multiplier.Value));
            param.Multiplier.Value = 0.5;
            param.SaveCommand.Execute();
            // The list shows the multiplier as text, so the wait matches the string "0.5".
            edit = app.WaitForShown<ModuleInputEditViewModel>(vm => vm.Parameters.Any(p => p.Multiplier == "0.5"));
            edit.Name.Value = name + "-2";
            edit.SaveCommand.Execute();
            list = app.WaitForShown<ModulesInputSettingViewModel>(vm => vm.ModelsSetting.Any(m => m.Name == name + "-2"));
            // Checks through the facade that the renamed module kept the address and port from the
            // dialog.
            var saved = app.IoC.Resolve<IManagmentFacade>().GetDevices(DeviceFilter.Input).Data.Single(d => d.Name == name + "-2");
            Assert.Equal(("127.0.0.1", (uint)module.Port), (saved.TcpAddress, saved.TcpPort));

            // Delete, after the question.
            list.ModelsSetting.Single(m => m.Name == name + "-2").EditModule();
            edit = app.WaitForShown<ModuleInputEditViewModel>(vm => vm.IsEditPage && vm.Name.Value == name + "-2");
            edit.DeleteCommand.Execute();
            var question = app.WaitForShown<QuestionDialogViewModel>();
            Assert.Equal("Удалить устройство?", question.Model.Message);
            question.PositiveClick();
            list = app.WaitForShown<ModulesInputSettingViewModel>(vm => !vm.ModelsSetting.Any(m => m.Name == name + "-2"));
            // StartsWith covers both the original and the renamed name.
            Assert.DoesNotContain(app.IoC.Resolve<IManagmentFacade>().GetDevices(DeviceFilter.Input).Data, d => d.Name.StartsWith(name));

            list.BackCommand.Execute();
            app.WaitForShown<ChannelsViewModel>();
        }

        /// <summary>
        /// The parameters of a new module come from a file in a folder of the attached stick, picked in the file
        /// explorer, and are saved with it; a file with an address used twice is refused with the row named and
        /// nothing imported. Channels on them read the device's values in the file's byte and register order:
        /// high byte and register first (FALSE), and low byte and register first (TRUE).
        /// </summary>
        [Fact]
        public void Parameters_ImportedFromAFileOnTheStick()
        {
            // The stick is removed when the test ends, after the module has been deleted by
            // Dispose.
            using var stick = Stick.Insert(app);
            var folder = Directory.CreateDirectory(Path.Combine(stick.Path, "modules")).FullName;
            // Both rows read holding register 0 (function 3). The header is row 1, so the second
            // parameter is row 3, which the error message must name.
            WriteSheet(Path.Combine(folder, "twice.xlsx"),
                new[] { "Давление", "3", "0", "uint16", "1", "0.1", "FALSE", "FALSE", "FALSE", "0" },
                new[] { "Расход", "3", "0", "uint16", "0", "1", "FALSE", "FALSE", "FALSE", "0" });
            WriteSheet(Path.Combine(folder, "module.xlsx"),
                new[] { "Давление", "3", "0", "uint16", "1", "0.1", "FALSE", "FALSE", "FALSE", "0" },
                new[] { "Температура", "4", "10", "int32", "2", "0.5", "TRUE", "TRUE", "FALSE", "0" });
            // 2468 × 0.1 at precision 1 is expected to read "246.8".
            module.Bank.Holding[0] = 2468;
            module.Bank.Input[10] = 0x7929; // -1234567 = 0xFFED2979: bytes 79 29 ED FF, low first
            // With both low byte and low register first, 0x7929 and 0xEDFF give the int32
            // -1234567. Times 0.5 at precision 2 this reads "-617283.50".
            module.Bank.Input[11] = 0xEDFF;
            // Polling every second keeps WaitReading from waiting out the default period.
            MeasuringSetup.PollEverySecond(app);
            var main = app.MainAsAdmin();
            AppFixture.Tap(main.OpenInputModulesSettingCommand);
            app.WaitForShown<ModulesInputSettingViewModel>().AddNewModuleCommand.Execute();
            var edit = app.WaitForShown<ModuleInputEditViewModel>();

            Assert.Empty(edit.Parameters);
            OpenFile(edit, "twice.xlsx");
            var message = app.WaitForShown<MessageDialogViewModel>();
            Assert.Equal("Дубликат адреса параметра на 3 ряду", message.Message);
            message.ButtonClick();
            // The refused file imports nothing, not even its first valid row.
            Assert.Empty(edit.Parameters);

            OpenFile(edit, "module.xlsx");
            AppFixture.WaitUntil(() => edit.Parameters.Count == 2, "parameters imported");
            // Before saving, the data type is shown as written in the file (lowercase). After
            // saving and reopening, it comes back in the enum's spelling.
            Assert.Equal(new[] { "Давление 0 3 uint16 1 0.1", "Температура 10 4 int32 2 0.5" },
                edit.Parameters.Select(p => $"{p.Name} {p.Address} {p.ReadFunction} {p.DataType} {p.Precision} {p.Multiplier}"));

            // Saved with the module: its screen shows them again.
            edit.Name.Value = name;
            edit.OpenExtendSetting.Execute();
            var dialog = app.WaitForShown<ModuleDialogViewModel>();
            dialog.DialogModel.SelectedProtocol = dialog.DialogModel.ProtocolItems.Single(p => p.Protocol == Protocol.ModbusTCP);
            dialog.DialogModel.NetworkAddress.Value = "127.0.0.1";
            dialog.DialogModel.Port.Value = (uint)module.Port;
            dialog.SaveCommand.Execute();
            AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(dialog), "communication dialog closed");
            edit.SaveCommand.Execute();
            var list = app.WaitForShown<ModulesInputSettingViewModel>(vm => vm.ModelsSetting.Any(m => m.Name == name));
            list.ModelsSetting.Single(m => m.Name == name).EditModule();
            edit = app.WaitForShown<ModuleInputEditViewModel>(vm => vm.IsEditPage && vm.Name.Value == name);
            // (The file's multiplier is read as a float, so 0.1 comes back as 0.10000000149...)
            Assert.Equal(new[] { "Давление 0 3 Uint16 1 0.1", "Температура 10 4 Int32 2 0.5" },
                edit.Parameters.Select(p => $"{p.Name} {p.Address} {p.ReadFunction} {p.DataType} {p.Precision} {Math.Round(double.Parse(p.Multiplier, CultureInfo.InvariantCulture), 6).ToString(CultureInfo.InvariantCulture)}"));
            var managment = app.IoC.Resolve<IManagmentFacade>();
            var deviceId = managment.GetDevices(DeviceFilter.Input).Data.Single(d => d.Name == name).Id;
            // Only parameters with no channel yet are returned. Each one is picked by its register
            // address.
            var parameters = managment.GetEmptyParametersByDevice(deviceId).ToList();
            WaitReading(MeasuringSetup.AddChannel(app, deviceId, parameters.Single(p => p.Address == 0).Code, MeasuringSetup.UniqueName("Давл")).Id, "246.8");
            WaitReading(MeasuringSetup.AddChannel(app, deviceId, parameters.Single(p => p.Address == 10).Code, MeasuringSetup.UniqueName("Темп")).Id, "-617283.50");

            edit.BackCommand.Execute();
            app.WaitForShown<ModulesInputSettingViewModel>().BackCommand.Execute();
            app.WaitForShown<ChannelsViewModel>();
        }

        /// <summary>
        /// A `user` module over Modbus RTU, at unit address 1 with 9600 baud 8N1, is read through the USB-serial
        /// adapter plugged into the panel, whose line goes to the stand-in's RTU port: its channel reads the register.
        /// </summary>
        [Fact]
        public void UserModuleOverRtu_ReadThroughTheUsbSerialAdapter()
        {
            // This slave is reached over its RTU port rather than TCP.
            using var rtuModule = new Slave(0, 0);
            rtuModule.Bank.Holding[3] = 4321;
            rtuModule.Start();
            // The adapter's line is tied to the slave's RTU port, so the panel reaches it as a
            // serial device.
            using var adapter = SerialAdapter.PlugIn(rtuModule.RtuPort.Value);
            MeasuringSetup.PollEverySecond(app);
            var main = app.MainAsAdmin();
            AppFixture.Tap(main.OpenInputModulesSettingCommand);
            app.WaitForShown<ModulesInputSettingViewModel>().AddNewModuleCommand.Execute();
            var edit = app.WaitForShown<ModuleInputEditViewModel>();
            edit.Name.Value = name;
            edit.AddNewParam.Execute();
            var param = app.WaitForShown<ParamEditViewModel>();
            param.Name.Value = "Счётчик";
            // The read function is left at its default. The expected 4321 from holding register 3
            // relies on that default reading holding registers.
            param.Address.Value = 3;
            param.FormatDataItems.SelectedItem = param.FormatDataItems.Items.Single(i => i.Value == DataType.Uint16);
            param.SaveCommand.Execute();
            edit = app.WaitForShown<ModuleInputEditViewModel>(vm => vm.Parameters.Count == 1);

            edit.OpenExtendSetting.Execute();
            var dialog = app.WaitForShown<ModuleDialogViewModel>();
            var settings = dialog.DialogModel;
            settings.SelectedProtocol = settings.ProtocolItems.Single(p => p.Protocol == Protocol.ModbusRTU);
            // Choosing RTU switches the dialog to its serial fields (address, speed, framing).
            Assert.True(settings.RtuDialog);
            settings.Address.Value = 1;
            settings.SelectedDataRate = settings.DataRateItems.Single(r => r.DataRateEnum == DataRateEnum.Speed9600);
            settings.SelectedSerialSetup = settings.SerialSetupItems.Single(r => r.SerialSetup == SerialSetup._8N1);
            dialog.SaveCommand.Execute();
            AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(dialog), "communication dialog closed");
            edit.SaveCommand.Execute();
            var list = app.WaitForShown<ModulesInputSettingViewModel>(vm => vm.ModelsSetting.Any(m => m.Name == name));
            Assert.Equal("ModbusRTU", list.ModelsSetting.Single(m => m.Name == name).Interface);
            var device = app.IoC.Resolve<IManagmentFacade>().GetDevices(DeviceFilter.Input).Data.Single(d => d.Name == name);
            // The speed and framing picked in the dialog must be stored on the device.
            Assert.Equal((9600u, SerialSetup._8N1), (device.SerialSpeed, device.SerialSetup));

            // A channel on its parameter reads the register through the adapter.
            var parameter = app.IoC.Resolve<IManagmentFacade>().GetEmptyParametersByDevice(device.Id).Single().Code;
            var channel = MeasuringSetup.AddChannel(app, device.Id, parameter, MeasuringSetup.UniqueName("RTU"));
            WaitReading(channel.Id, "4321");

            list.BackCommand.Execute();
            app.WaitForShown<ChannelsViewModel>();
        }

        /// <summary>Waits for a polling cycle in which the channel reads the value without error.</summary>
        private void WaitReading(int channelId, string value)
        {
            var managment = app.IoC.Resolve<IManagmentFacade>();
            var read = false;
            // The flag is ORed in, so once a cycle has reported the value, later cycles (even
            // failing ones) cannot clear it.
            EventHandler<IEnumerable<Channel>> handler = (s, channels) =>
                read |= channels.Any(c => c.Id == channelId && c.ErrorCode == CommunicationErrors.None && c.Value == value);
            // Subscribing before waiting means every cycle from now on is checked.
            managment.OnChannelsUpdated += handler;
            try
            {
                AppFixture.WaitUntil(() => read, $"channel {channelId} reads {value}");
            }
            finally
            {
                // Unsubscribing in finally stops the handler from outliving the test, even when
                // the wait times out.
                managment.OnChannelsUpdated -= handler;
            }
        }

        /// <summary>The file explorer on the stick: into the folder, then the file picked and opened.</summary>
        private void OpenFile(ModuleInputEditViewModel edit, string file)
        {
            AppFixture.Tap(edit.LoadParamFromFile);
            var explorer = app.WaitForShown<DialogFileExplorerViewModel>();
            // The first click selects the folder and OpenFile enters it. The second pair selects
            // and opens the file.
            explorer.OnClick(explorer.Files.Single(f => f.Name == "modules"));
            explorer.OpenFile();
            explorer.OnClick(explorer.Files.Single(f => f.Name == file));
            explorer.OpenFile();
            // The explorer closes once the file is opened. The import's result or error message is
            // awaited by the caller.
            AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(explorer), "file explorer closed");
        }

        /// <summary>A parameter file as the README describes it: a header row, then one parameter per row (columns A-J).</summary>
        private static void WriteSheet(string path, params string[][] rows)
        {
            // The document is written to the file when it is disposed at the end of the method.
            using var document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook);
            var workbook = document.AddWorkbookPart();
            workbook.Workbook = new Workbook();
            var sheetData = new SheetData();
            var sheetPart = workbook.AddNewPart<WorksheetPart>();
            sheetPart.Worksheet = new Worksheet(sheetData);
            // The single sheet is linked to its worksheet part by relationship id.
            workbook.Workbook.AppendChild(new Sheets(new Sheet { Id = workbook.GetIdOfPart(sheetPart), SheetId = 1, Name = "Параметры" }));
            var header = new[] { "Имя", "Функция", "Адрес", "Формат", "Точность", "Множитель", "Мл. байт", "Мл. регистр", "Маска", "Номер маски" };
            // The row number is raised before use, so the header is row 1 and the first parameter
            // row 2.
            uint index = 0;
            foreach (var values in new[] { header }.Concat(rows))
            {
                index++;
                // Column letters run from A for each value, e.g. the third value of row 2 goes to
                // C2. Inline strings need no shared string table.
                sheetData.AppendChild(new Row(values.Select((v, i) => new Cell
                {
                    CellReference = $"{(char)('A' + i)}{index}",
                    DataType = CellValues.InlineString,
                    InlineString = new InlineString(new Text(v)),
                })) { RowIndex = index });
            }
        }
    }
}
