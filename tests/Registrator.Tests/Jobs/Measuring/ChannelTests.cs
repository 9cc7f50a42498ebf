/*
 * Drives the channel settings screens through their view models, as a user would, against one
 * Modbus TCP module that the constructor registers with a single holding register parameter. The
 * single test runs the whole channel life cycle: it creates a channel by picking the module,
 * parameter and colour from dialogs and setting the limits, then edits it, then deletes it. After
 * each step it checks both what the list screen shows and what the management facade stored. Each
 * dialog is awaited through the shared app fixture before it is used, and the test waits for it to
 * close before the next step.
 */
using System;
using System.Linq;
using ModbusDevice;
using Registrator.Core;
using Registrator.Tests.Start;
using Registrator.UI.ViewModels;
using Xunit;

namespace Registrator.Tests.Jobs.Measuring
{
    /// <summary>Channels (ChannelsSetting, ChannelEdit, ColorPicker, DialogSpinner).</summary>
    [Collection("App")]
    public class ChannelTests : IDisposable
    {
        private readonly AppFixture app;
        /// <summary>
        /// The slave serves 1234 in holding register 0 on a free port. xUnit builds a new instance
        /// for each test, so each test gets its own slave.
        /// </summary>
        private readonly Slave module = MeasuringSetup.StartModule((0, 1234));
        private readonly string moduleName = MeasuringSetup.UniqueName("Каналы");
        private readonly int moduleId;

        public ChannelTests(AppFixture app)
        {
            this.app = app;
            // Registers the module through the app's services rather than the screens, so the test
            // starts straight at the channel screens.
            moduleId = MeasuringSetup.AddModule(app, module, moduleName, MeasuringSetup.Holding("Давление", 0));
        }

        public void Dispose()
        {
            // The module is removed before its slave is stopped. RemoveModule also deletes any
            // channels left on it, so a test that fails half-way leaves no channel behind.
            MeasuringSetup.RemoveModule(app, moduleId);
            module.Dispose();
        }

        /// <summary>
        /// A channel is added on the module's parameter (module and parameter picked in their lists) with a name, a
        /// colour from the picker and alarm/warning limits (limits out of order are refused, nothing saved), then
        /// renamed with another limit, and deleted after the question.
        /// </summary>
        [Fact]
        public void Channel_AddedOnAModuleParameterWithColourAndLimits_EditedAndDeleted()
        {
            var name = MeasuringSetup.UniqueName("Канал");
            var main = app.MainAsAdmin();
            AppFixture.Tap(main.OpenChannelsSettingCommand);
            var list = app.WaitForShown<ChannelsSettingViewModel>();
            list.CreateNewChannelCommand.Execute();
            var edit = app.WaitForShown<ChannelEditViewModel>(vm => !vm.IsEditPage);

            // The module, then its parameter, from the spinners' lists.
            edit.ModuleItems.OpenDialog.Execute();
            // The header picks the module list apart from the parameter list opened next, since
            // both use the same spinner view model.
            var spinner = app.WaitForShown<DialogSpinnerViewModel>(vm => vm.HeaderDialog == "Модуль");
            spinner.OnClick(spinner.Items.Single(i => i.Value == moduleName).Number);
            // The list must be gone before the parameter spinner is opened, so the next
            // WaitForShown cannot pick up this one.
            AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(spinner), "module list closed");
            edit.RegisterItems.OpenDialog.Execute();
            spinner = app.WaitForShown<DialogSpinnerViewModel>(vm => vm.HeaderDialog == "Параметр");
            spinner.OnClick(spinner.Items.Single(i => i.Value == "Давление").Number);
            AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(spinner), "parameter list closed");
            Assert.Equal((moduleName, "Давление"), (edit.SelectedModule.Value.Name, edit.RegisterItems.SelectedItem.Value.Name));

            edit.Model.Name.Value = name;
            var firstColour = edit.Model.ChannelColor;
            edit.LoadColorsSet.Execute();
            var colours = app.WaitForShown<ColorPickerDialogViewModel>();
            // A colour different from the current one is chosen, so the check below proves the
            // picker really changed it.
            var colour = colours.ColorItems.First(c => c.Value != firstColour).Value;
            colours.ColorItems.Single(c => c.Value == colour).ChoseColor();
            AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(colours), "colour picker closed");
            Assert.Equal(colour, edit.Model.ChannelColor);

            // Limits: a warning above the alarm is refused first.
            foreach (var limit in new[] { edit.Model.AlarmMinValue, edit.Model.WarningMinValue, edit.Model.WarningMaxValue, edit.Model.AlarmMaxValue })
            {
                // Each limit is switched on before its value is set. The reopened screen later
                // checks that all four come back switched on.
                limit.IsEditable = true;
            }

            edit.Model.AlarmMinValue.Value = 10;
            edit.Model.WarningMinValue.Value = 20;
            edit.Model.WarningMaxValue.Value = 950;
            // With the alarm maximum at 900, a warning maximum of 950 breaks the order alarm min ≤
            // warning min ≤ warning max ≤ alarm max, so the save must be refused.
            edit.Model.AlarmMaxValue.Value = 900;
            edit.SaveCommand.Execute();
            Assert.Equal("Не все поля корректны", app.WaitForShown<MessageDialogViewModel>().Message);
            Assert.Equal("Недопустимое значение", edit.Model.WarningMaxValue.ErrorMessage);
            app.WaitForShown<MessageDialogViewModel>().ButtonClick();
            // The refused save must not have stored the channel.
            Assert.DoesNotContain(app.IoC.Resolve<IManagmentFacade>().GetChannels().Data, c => c.Name == name);

            // 10 ≤ 20 ≤ 800 ≤ 900 now holds, so this save goes through and returns to the list.
            edit.Model.WarningMaxValue.Value = 800;
            AppFixture.Tap(edit.SaveCommand);
            // The list is awaited until it holds the new channel, because the list screen reloads
            // after the save.
            list = app.WaitForShown<ChannelsSettingViewModel>(vm => vm.ChannelsSetting.Any(c => c.Name == name));
            var row = list.ChannelsSetting.Single(c => c.Name == name);
            Assert.Equal((moduleName, "Давление", colour), (row.Module, row.Register, row.Color));

            // Edit: the screen shows what was saved; the name and the alarm maximum change.
            row.EditModule();
            edit = app.WaitForShown<ChannelEditViewModel>(vm => vm.IsEditPage && vm.Model.Name.Value == name);
            var m = edit.Model;
            Assert.Equal((10d, 20d, 800d, 900d), (m.AlarmMinValue.Value, m.WarningMinValue.Value, m.WarningMaxValue.Value, m.AlarmMaxValue.Value));
            Assert.True(m.AlarmMinValue.IsEditable && m.WarningMinValue.IsEditable && m.WarningMaxValue.IsEditable && m.AlarmMaxValue.IsEditable);
            m.Name.Value = name + "-2";
            m.AlarmMaxValue.Value = 1000;
            edit.SaveCommand.Execute();
            list = app.WaitForShown<ChannelsSettingViewModel>(vm => vm.ChannelsSetting.Any(c => c.Name == name + "-2"));
            var saved = app.IoC.Resolve<IManagmentFacade>().GetChannels().Data.Single(c => c.Name == name + "-2");
            // Only the alarm maximum and the name were changed, so the colour must survive the
            // edit and the limit must stay on.
            Assert.Equal((1000d, true, colour), (saved.Settings.AlarmMaxValue, saved.Settings.AlarmMaxEnable, saved.Color));

            // Delete, after the question.
            list.ChannelsSetting.Single(c => c.Name == name + "-2").EditModule();
            edit = app.WaitForShown<ChannelEditViewModel>(vm => vm.IsEditPage && vm.Model.Name.Value == name + "-2");
            edit.DeleteCommand.Execute();
            var question = app.WaitForShown<QuestionDialogViewModel>();
            Assert.Equal("Удалить канал?", question.Model.Message);
            question.PositiveClick();
            // Waiting for LoadChannelsTask as well lets the list finish reloading before Back is
            // pressed. StartsWith covers both the first and the renamed name.
            list = app.WaitForShown<ChannelsSettingViewModel>(vm => !vm.ChannelsSetting.Any(c => c.Name.StartsWith(name)) && vm.LoadChannelsTask.IsCompleted);
            Assert.DoesNotContain(app.IoC.Resolve<IManagmentFacade>().GetChannels().Data, c => c.Name.StartsWith(name));

            list.BackCommand.Execute();
            app.WaitForShown<ChannelsViewModel>();
        }
    }
}
