/*
 * Drives the registrator settings screen through its view models the way a user taps it, then
 * checks the effect in the settings facade, the USB facade, the group manager, the journal, the
 * system clock and the stored readings. Each test opens the screen from the main screen with
 * OpenSettings. It changes values through dialogs that the ChooseFormat and SetClock helpers open,
 * fill and wait to close. In finally it puts the old state back and taps Back, because every class
 * in the "App" collection shares one fixture, so what a test leaves behind carries over to the
 * next one.
 */
using System;
using System.IO;
using System.Linq;
using ModbusDevice;
using Registrator.Core;
using Registrator.Core.Models;
using Registrator.Core.Localization;
using Registrator.Core.Models.RelayManagment;
using Registrator.Core.Settings;
using Registrator.Core.Usb;
using Registrator.DAL.Sync;
using Registrator.Tests.Start;
using Registrator.UI.ViewModels;
using Xunit;

namespace Registrator.Tests.Jobs.Usb
{
    /// <summary>The registrator settings screen (RegistratorSettings).</summary>
    [Collection("App")]
    public class RegistratorSettingsTests
    {
        /// <summary>
        /// The shared app fixture, whose settings, devices and data persist across the collection's
        /// tests.
        /// </summary>
        private readonly AppFixture app;

        public RegistratorSettingsTests(AppFixture app)
        {
            this.app = app;
        }

        private RegistratorSettingsViewModel OpenSettings(MainViewModel main)
        {
            // Opens the screen from the main screen, as the user does, and blocks until its view
            // model is shown.
            AppFixture.Tap(main.OpenRegisterSettingCommand);
            return app.WaitForShown<RegistratorSettingsViewModel>();
        }

        private void ChooseFormat(RegistratorSettingsViewModel screen, ExportFileFormat format)
        {
            AppFixture.Tap(screen.FormatItems.OpenDialog);
            var dialog = app.WaitForShown<DialogSpinnerViewModel>();
            // A dialog item carries only a Number, which indexes the screen's FormatItems.Items.
            // The item chosen is the one whose entry has the wanted format, and Single fails the
            // test unless exactly one matches.
            dialog.Items.Single(i => screen.FormatItems.Items[i.Number].Value.Format == format).SelectCommand();
            // Waiting for the list to close keeps the caller's next step from running while the
            // dialog is still on top.
            AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(dialog), "the format list closed");
        }

        private void SetClock(RegistratorSettingsViewModel screen, DateTime time)
        {
            AppFixture.Tap(screen.EditDateTimeCommand);
            var dialog = app.WaitForShown<DialogDateTimeViewModel>();
            // One DateTime feeds both fields: for 14:35:20 on some day, Date gets that day at
            // midnight and TimeOfDay gets 14:35:20.
            dialog.Date = time.Date;
            dialog.Time = time.TimeOfDay;
            AppFixture.Tap(dialog.SaveCommand);
            AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(dialog), "the clock dialog closed");
        }

        /// <summary>
        /// Device name, poll period, export format and export of channel groups are saved at once and the first
        /// three are written to the journal; an empty name and a period outside 10..600 s are refused with nothing changed.
        /// </summary>
        [Fact]
        public void NamePeriodFormatAndGroups_AreSavedAndLogged_EmptyNameAndPeriodOutsideTheRuleRefused()
        {
            var main = app.GoToMain();
            var settings = app.IoC.Resolve<ISettingsFacade>();
            var usb = app.IoC.Resolve<IUsbFacade>();
            var groups = app.IoC.Resolve<IGroupManager>();
            // Only the channel number is needed here; the input module's name is discarded.
            var channel = app.MeasuringChannel(out _);
            // A group holding one channel, under a name made from six hex digits of a fresh Guid,
            // makes the group export count below nonzero.
            var group = groups.Add("Группа " + Guid.NewGuid().ToString("N").Substring(0, 6), new System.Collections.Generic.List<int> { channel }).Data;
            // Captured before any change so finally can restore every one of them.
            var (oldName, oldPeriod, oldFormat, oldGroups) = (settings.DeviceName, settings.RequestPeriod, settings.ExportFileFormat, settings.ExportChannelGroupsEnabled);
            var newName = "Прибор " + Guid.NewGuid().ToString("N").Substring(0, 6);
            // The period always differs from the old one and stays inside 10..600: an old 20 gives
            // 30, and any other value gives 20.
            var newPeriod = oldPeriod == 20 ? 30 : 20;
            var screen = OpenSettings(main);
            try
            {
                Assert.Equal(oldName, screen.DeviceName);
                Assert.Equal(oldPeriod, screen.IntervalCall.Value);

                AppFixture.Tap(screen.EditNameCommand);
                var name = app.WaitForShown<NameDialogViewModel>(vm => vm.DeviceNameVisibility);
                Assert.Equal(oldName, name.Name.Value);
                // An empty name fails validation: SaveCommand leaves the dialog up, sets an error
                // and leaves the stored name untouched.
                name.Name.Value = "";
                name.SaveCommand();
                Assert.False(name.Name.IsValid);
                Assert.False(string.IsNullOrEmpty(name.Name.ErrorMessage));
                Assert.Contains(name, app.ShownViewModels);
                Assert.Equal(oldName, settings.DeviceName);
                name.Name.Value = newName;
                name.SaveCommand();
                AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(name), "the name dialog closed");
                Assert.Equal(newName, screen.DeviceName);
                Assert.Equal(newName, settings.DeviceName);

                // 5 is below the minimum of 10, so the field turns invalid and the stored period
                // keeps its old value.
                screen.IntervalCall.Value = 5;
                Assert.False(screen.IntervalCall.IsValid);
                Assert.Equal("Не менее 10 и не более 600", screen.IntervalCall.ErrorMessage);
                Assert.Equal(oldPeriod, settings.RequestPeriod);
                // A valid value is saved as soon as it is set, with no save command.
                screen.IntervalCall.Value = newPeriod;
                Assert.True(screen.IntervalCall.IsValid);
                Assert.Equal(newPeriod, settings.RequestPeriod);

                // The format always changes: Csv becomes All, and any other format becomes Csv.
                var format = oldFormat == ExportFileFormat.Csv ? ExportFileFormat.All : ExportFileFormat.Csv;
                ChooseFormat(screen, format);
                Assert.Equal(format, settings.ExportFileFormat);
                Assert.Equal(format, screen.SelectedFormat.Format);
                // The export file type follows the format, csv for Csv and excel_csv otherwise.
                Assert.Equal(format == ExportFileFormat.Csv ? FileType.csv : FileType.excel_csv, app.ExportFileType());

                screen.IsGroupRecord = true;
                Assert.True(settings.ExportChannelGroupsEnabled);
                // With group export on, the USB side counts every channel in every group. The
                // group added above makes that count positive, and switching export off drops it
                // to 0.
                Assert.Equal(groups.GetAll().Sum(g => g.ChannelNumbers.Count), usb.GetGroupChannelCount());
                Assert.True(usb.GetGroupChannelCount() > 0);
                screen.IsGroupRecord = false;
                Assert.False(settings.ExportChannelGroupsEnabled);
                Assert.Equal(0, usb.GetGroupChannelCount());

                var journal = app.Journal();
                // Each change is journaled with its new value in quotes; the group switch is not
                // checked here.
                Assert.Contains(journal, m => m.Contains($"[Имя прибора: \"{newName}\"]"));
                Assert.Contains(journal, m => m.Contains($"[Период опроса: \"{newPeriod}\"]"));
                Assert.Contains(journal, m => m.Contains($"[Формат хранения данных: \"{format.GetLocale()}\"]"));
            }
            finally
            {
                // Put back (through the settings the screen saves to: another test may have set a period the screen refuses).
                settings.SetDeviceName(oldName);
                settings.SetRequestPeriod(oldPeriod);
                settings.SetExportFileFormat(oldFormat);
                // The group switch goes back through the screen, which writes it to the settings.
                screen.IsGroupRecord = oldGroups;
                groups.Delete(group.Id);
                AppFixture.Tap(screen.BackCommand);
            }
        }

        /// <summary>
        /// Setting the date and time asks the system for that clock (by hand, not from the network), shifts the stored
        /// readings by the same amount, and is written to the journal.
        /// </summary>
        [Fact]
        public void DateAndTime_SetsTheClock_StoredReadingsShiftWithIt_Logged()
        {
            var main = app.GoToMain();
            var channel = app.MeasuringChannel(out _);
            // A stored reading from before the clock change, whose move is checked after it.
            var reading = app.WaitReadings(channel, 1).Last();
            var screen = OpenSettings(main);
            var clock = DateTime.Now.AddMinutes(10);
            // Sub-second ticks are dropped, so 12:10:05.734 becomes 12:10:05.000. The requested
            // time can then be checked within one second, and the journal line printed to the
            // second matches.
            clock = clock.AddTicks(-(clock.Ticks % TimeSpan.TicksPerSecond));
            // before and after bracket the change, so the instant the clock was set lies somewhere
            // between them.
            var before = DateTime.Now;
            SetClock(screen, clock);
            var after = DateTime.Now;
            try
            {
                // auto_time at 0 means the clock is set by hand, not from the network.
                Assert.Equal(0, Android.Provider.Settings.Global.GetInt(null, "auto_time"));
                // The last time passed to the AlarmManager, in milliseconds since the epoch, read
                // as local time.
                var asked = DateTimeOffset.FromUnixTimeMilliseconds(Android.App.AlarmManager.SetTimes.Last()).LocalDateTime;
                Assert.InRange(asked, clock, clock.AddSeconds(1));
                Assert.Equal(clock.ToString("HH:mm dd.MM.yyyy"), screen.DateString);

                // Stored times move by clock minus the setting instant t, with before ≤ t ≤ after.
                // So the reading now lies between reading + (clock − after) and reading + (clock −
                // before), widened by one second each side. If setting takes 2 s, the window is 4
                // s wide.
                var shifted = app.Readings(channel, reading.DateTime + (clock - after) - TimeSpan.FromSeconds(1), reading.DateTime + (clock - before) + TimeSpan.FromSeconds(1));
                Assert.Contains(shifted, r => r.Value == reading.Value && r.ErrorCode == reading.ErrorCode);
                // Within ±1 ms of the old time no reading with that exact time is left: it moved
                // rather than being copied.
                Assert.DoesNotContain(app.Readings(channel, reading.DateTime.AddMilliseconds(-1), reading.DateTime.AddMilliseconds(1)), r => r.DateTime == reading.DateTime);
                Assert.Contains(app.Journal(), m => m.Contains($"[Дата/Время: \"{clock:HH:mm:ss dd.MM.yyyy}\"]"));
            }
            finally
            {
                // The clock back, so the stored data moves back by the same amount.
                SetClock(screen, DateTime.Now.AddSeconds(1.1) - (clock - (before + TimeSpan.FromTicks((after - before).Ticks / 2))));
                AppFixture.Tap(screen.BackCommand);
            }
        }

        /// <summary>
        /// The configuration exported to the stick (under a file name; an empty name is refused, and with no stick the
        /// screen says so) and imported from it restores the modules, channels and relays removed since.
        /// </summary>
        [Fact]
        public void ConfigurationExportToStickAndImport_RestoresModulesChannelsAndRelays()
        {
            var main = app.GoToMain();
            var managment = app.IoC.Resolve<IManagmentFacade>();
            var relays = app.IoC.Resolve<IRelayManagmentFacade>();
            var channelNumber = app.MeasuringChannel(out var inputName);
            // A Slave started on a port for the output module to be added on; using disposes it
            // when the test ends.
            using var relayModule = new Slave();
            relayModule.Start();
            var outputName = "Реле " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var outputId = UsbSteps.AddModule(app, outputName, relayModule.Port, DeviceFilter.Output, "relay");
            var channel = managment.GetChannels().Data.Single(c => c.Number == channelNumber);
            // A relay on output "out1" of the new module, driven by the channel with a More
            // comparison against the static value 50000.
            var relay = relays.AddRelay(new AddRelayForm
            {
                ChannelId = channel.Id,
                DeviceId = outputId,
                ParameterCode = "out1",
                Expression = new Expression(Compare.More, RangeSource.StaticValue, 50000, false),
            });
            // The relay's message is shown if adding it failed.
            Assert.False(relay.IsError, relay.Message);
            var fileName = "conf-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // With no stick in, the first export must answer with the "not connected" message.
            app.Device.DetachStick();
            var screen = OpenSettings(main);
            try
            {
                AppFixture.Tap(screen.ExportConfigCommand);
                app.WaitForShown<MessageDialogViewModel>(vm => vm.Message == "USB-носитель не подключен").ButtonClick();

                var uuid = app.PlugStick(main);
                // The password the export is made with; the import below must use the same one.
                screen.Password = "пароль";
                AppFixture.Tap(screen.ExportConfigCommand);
                var name = app.WaitForShown<NameDialogViewModel>(vm => vm.FileNameVisibility);
                name.Name.Value = "";
                name.SaveCommand();
                Assert.False(name.Name.IsValid);
                Assert.Contains(name, app.ShownViewModels);
                // The refused empty name wrote no configuration file to the stick.
                Assert.Empty(Directory.GetFiles(UsbSteps.StickFolder(uuid), "*." + SettingsSyncManager.FileExt));
                name.Name.Value = fileName;
                name.SaveCommand();
                app.WaitForShown<MessageDialogViewModel>(vm => vm.Message == "Конфигурация сохранена на USB-носитель").ButtonClick();
                Assert.True(File.Exists(Path.Combine(UsbSteps.StickFolder(uuid), fileName + "." + SettingsSyncManager.FileExt)));

                // Imported with a wrong password: refused, and the modules and the channel stay.
                screen.Password = "другой";
                // An import with a password other than the export's one is refused and leaves the
                // devices and the channel as they were.
                AppFixture.Tap(screen.ImportConfigCommand);
                app.WaitForShown<DialogSpinnerViewModel>().Items.Single(i => i.Value == fileName).SelectCommand();
                app.WaitForShown<QuestionDialogViewModel>(vm => vm.Model.Key == "import_config").PositiveClick();
                app.WaitForShown<MessageDialogViewModel>(vm => vm.Message.StartsWith("Ошибка импорта конфигурации")).ButtonClick();
                Assert.Contains(managment.GetDevices(DeviceFilter.Input).Data, d => d.Name == inputName);
                Assert.Contains(managment.GetChannels().Data, c => c.Id == channel.Id);
                screen.Password = "пароль";

                // What another job's screens would do: the relay, the channel and both modules removed.
                Assert.False(relays.DeleteRelay(relay.Data).IsError);
                // Deleted in order: relay, channel, output module, then input module, so nothing
                // left refers to a removed item.
                Assert.False(managment.DeleteChannel(channel.Id).IsError);
                Assert.False(managment.DeleteDevice(outputId).IsError);
                Assert.False(managment.DeleteDevice(managment.GetDevices(DeviceFilter.Input).Data.Single(d => d.Name == inputName).Id).IsError);

                AppFixture.Tap(screen.ImportConfigCommand);
                var files = app.WaitForShown<DialogSpinnerViewModel>();
                files.Items.Single(i => i.Value == fileName).SelectCommand();
                app.WaitForShown<QuestionDialogViewModel>(vm => vm.Model.Key == "import_config").PositiveClick();
                // The same file, now imported with the export's password, succeeds.
                app.WaitForShown<MessageDialogViewModel>(vm => vm.Message == "Конфигурация загружена").ButtonClick();

                Assert.Contains(managment.GetDevices(DeviceFilter.Input).Data, d => d.Name == inputName);
                // The restored module is looked up again by name, and finally uses this id. If the
                // import failed, the id stays the one added at the start.
                outputId = managment.GetDevices(DeviceFilter.Output).Data.Single(d => d.Name == outputName).Id;
                // The channel comes back under the input module's name and the same number.
                channel = managment.GetChannels().Data.Single(c => c.Name == inputName && c.Number == channelNumber);
                Assert.Contains(relays.GetRelaysByChannel(channel.Id), r => r.DeviceId == outputId);
            }
            finally
            {
                // Relays are removed before their output module; this covers the restored relay as
                // well as the original one.
                foreach (var r in relays.GetAllRelays().Where(r => r.DeviceId == outputId))
                {
                    relays.DeleteRelay(r.Id);
                }

                managment.DeleteDevice(outputId);
                // The stick comes out so later tests start without one.
                app.Device.DetachStick();
                AppFixture.Tap(screen.BackCommand);
            }
        }
    }
}
