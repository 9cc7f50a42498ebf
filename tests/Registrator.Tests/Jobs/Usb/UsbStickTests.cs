/*
 * Drives the app's USB stick dialogs through their view models, with the shared steps plugging a
 * stick, giving a measuring channel and running the archiving timer's handler directly. The first
 * test checks the stick's dialog against a DriveInfo of the mounted folder. It then counts timer
 * exports through the facade's OnSyncResultByTimer event, emptying the stick before each step so
 * that only newly written files are seen. The second test picks a period in the same dialog,
 * checks the exported CSV rows around the period's end, and checks that the stick is then gone.
 * Both tests detach the stick in finally, so none stays attached after a test.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Registrator.Core;
using Registrator.Core.Extensions;
using Registrator.Core.Settings;
using Registrator.Core.Usb;
using Registrator.Tests.Start;
using Registrator.UI.ViewModels;
using Xunit;

namespace Registrator.Tests.Jobs.Usb
{
    /// <summary>The USB stick (DialogUsbInfo, DialogArchivingCommand, DialogExtractUsb).</summary>
    [Collection("App")]
    public class UsbStickTests
    {
        private readonly AppFixture app;

        public UsbStickTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// An attached stick shows its size, free space and days left; a step of the archiving timer writes the stored
        /// readings and the journal to it in the chosen export format; paused, the timer writes nothing; resumed, it writes again.
        /// </summary>
        [Fact]
        public void Attached_ShowsSizeFreeSpaceDays_ArchivingTimerWritesReadingsAndEvents_PauseStopsIt_ResumeRestartsIt()
        {
            var main = app.GoToMain();
            var channel = app.MeasuringChannel(out var channelName);
            var usb = app.IoC.Resolve<IUsbFacade>();
            var settings = app.IoC.Resolve<ISettingsFacade>();
            // PlugStick returns only once main.UsbDays is no longer -1, so the stick is counted
            // before its dialog opens.
            var uuid = app.PlugStick(main);
            try
            {
                AppFixture.Tap(main.OpenUsb);
                var info = app.WaitForShown<DialogUsbInfoViewModel>();
                var drive = new DriveInfo(UsbSteps.StickFolder(uuid));
                Assert.Equal(uuid, info.UsbInfo.Uuid);
                Assert.Equal(drive.TotalSize, info.UsbInfo.TotalSpace);
                // The expected short size comes from Readable, which repeats the dialog's own
                // format.
                Assert.Equal(Readable(drive.TotalSize), info.UsbInfo.ShortTotalSpace);
                Assert.InRange(info.UsbInfo.FreeSpace, 1, drive.TotalSize);
                Assert.False(string.IsNullOrEmpty(info.UsbInfo.ShortFreeSpace));
                // The same extension the app uses turns the free space into days, and the dialog
                // must show exactly that number.
                var days = info.UsbInfo.FreeSpace.CalculateDays(app.IoC.Resolve<IManagmentFacade>(), settings, usb);
                Assert.True(days > 0);
                Assert.Equal(days, info.UsbInfo.AvialableDays);
                // The indicator caps the days at 999, so a stick good for 1500 days shows
                // "Ост.дней: 999".
                Assert.Equal($"Ост.дней: {Math.Min(days, 999)}", app.UsbStateText(main.UsbDays));
                info.CancelCommand();
                AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(info), "the stick's dialog closed");

                // The archiving timer: its step writes today's stored readings and events to the stick.
                var reading = app.WaitReadings(channel, 1).Last();
                var csv = (Func<string[]>)(() => UsbSteps.DayFiles(uuid, DateTime.Today, "csv"));
                var xlsx = (Func<string[]>)(() => UsbSteps.DayFiles(uuid, DateTime.Today, "xlsx"));
                // The export that runs on attaching has to finish first; otherwise its files could
                // land after EmptyStick and be taken for the timer's.
                AppFixture.WaitUntil(() => csv().Any() && !app.ExportController().IsSyncRunning, "the export on attaching done");
                // Subscribing only now keeps the export on attaching out of the count.
                usb.OnSyncResultByTimer += CountTimerResult;
                UsbSteps.EmptyStick(uuid);
                app.ArchivingTimerElapses();
                // A count of 1 is the result of this timer step.
                AppFixture.WaitUntil(() => timerResults == 1 && csv().Any(), "the timer's export on the stick");
                // CsvRowTimes gives HH:mm:ss strings, so the reading's time is formatted the same
                // way to be found among them.
                Assert.Contains(reading.DateTime.ToString("HH:mm:ss"), UsbSteps.CsvRowTimes(csv().Single(), channel));
                // Only the All format writes an XLSX, with an events sheet named "События" and a
                // sheet named "name.number" for the channel; in any other format no XLSX may
                // appear.
                if (settings.ExportFileFormat == ExportFileFormat.All)
                {
                    var events = UsbSteps.Workbook(xlsx().Single(), "События");
                    Assert.Contains($"{channelName}.{channel}", events.Sheets);
                    Assert.Contains(events.Texts, t => t.Contains("добавил модуль") && t.Contains(channelName));
                }
                else
                {
                    Assert.Empty(xlsx());
                }

                // Pause: the timer is stopped and its step writes nothing.
                Assert.True(settings.Archiving);
                AppFixture.Tap(main.ArchivingCommand);
                var pause = app.WaitForShown<DialogArchivingCommandViewModel>();
                Assert.True(pause.Archiving);
                pause.PauseCommand();
                AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(pause), "the archiving dialog closed");
                Assert.False(settings.Archiving);
                Assert.False(usb.IsSyncActive);
                UsbSteps.EmptyStick(uuid);
                app.ArchivingTimerElapses();
                // A paused step raises nothing to wait for, so a fixed pause gives a late write
                // time to show; the count must stay at 1.
                Thread.Sleep(1500);
                Assert.Equal(1, timerResults);
                Assert.Empty(csv());

                // Resume: archiving starts with an export, and the timer's step writes again.
                AppFixture.Tap(main.ArchivingCommand);
                var play = app.WaitForShown<DialogArchivingCommandViewModel>(vm => vm != pause);
                Assert.True(play.ArchivingStopped);
                play.PlayCommand();
                Assert.True(settings.Archiving);
                Assert.True(usb.IsSyncActive);
                // Resuming runs an export of its own that raises the event, which is why the count
                // reaches 2 before the timer step makes it 3.
                AppFixture.WaitUntil(() => timerResults == 2 && csv().Any(), "the export on resuming");
                UsbSteps.EmptyStick(uuid);
                app.ArchivingTimerElapses();
                AppFixture.WaitUntil(() => timerResults == 3 && csv().Any(), "the timer's export after resuming");
            }
            finally
            {
                // The facade outlives the test, so the handler is removed here to keep it from
                // counting into a later instance.
                usb.OnSyncResultByTimer -= CountTimerResult;
                app.Device.DetachStick();
            }
        }

        /// <summary>
        /// Counted with Interlocked so that increments from whatever thread raises the event are
        /// not lost; xUnit makes a new test instance per test, so it starts at 0.
        /// </summary>
        private int timerResults;

        private void CountTimerResult(object sender, Jalmenex.Base.Result<bool, SyncError> e) => Interlocked.Increment(ref timerResults);

        /// <summary>A size as the stick's dialog writes it: 1536 is "1.5 KB".</summary>
        private static string Readable(long bytes)
        {
            var units = new[] { "B", "KB", "MB", "GB", "TB" };
            double value = bytes;
            var unit = 0;
            // Each step keeps the exact quotient in value but divides bytes as an integer. For
            // 1536: value = 1.5, unit = 1, bytes = 1, and the loop ends, giving "1.5 KB". For
            // 1048576: the first step gives 1024 and the second gives 1, giving "1 MB".
            for (; unit < units.Length && bytes >= 1024; unit++, bytes /= 1024)
            {
                value = bytes / 1024.0;
            }

            return $"{value:0.##} {units[unit]}";
        }

        /// <summary>
        /// Export of a chosen period with safe removal: a begin older than six days is refused ("Не корректный период")
        /// and the period stays; the chosen period's readings (and none after it) are written to the stick and it is
        /// detached; then the main screen says there is no stick and its button opens nothing.
        /// </summary>
        [Fact]
        public void PeriodExportAndSafeRemoval_WritesThePeriodAndDetaches_ThenNoStickIsShown()
        {
            var main = app.GoToMain();
            var channel = app.MeasuringChannel(out _);
            var uuid = app.PlugStick(main);
            try
            {
                AppFixture.WaitUntil(() => UsbSteps.DayFiles(uuid, DateTime.Today, "csv").Any(), "the export on attaching done");

                AppFixture.Tap(main.OpenUsb);
                var info = app.WaitForShown<DialogUsbInfoViewModel>();
                info.EnablePeriod = true;
                var shownBegin = info.BeginDateString;
                AppFixture.Tap(info.EditBeginDateCommand);
                var picker = app.WaitForShown<DialogDateTimeViewModel>();
                // A begin seven days back is older than the six days allowed, so saving must bring
                // up the message and leave the begin as it was.
                picker.Date = DateTime.Today.AddDays(-7);
                picker.Time = TimeSpan.Zero;
                AppFixture.Tap(picker.SaveCommand);
                var message = app.WaitForShown<MessageDialogViewModel>(vm => vm.Message == "Не корректный период");
                Assert.Equal(shownBegin, info.BeginDateString);
                message.ButtonClick();

                AppFixture.Tap(info.EditBeginDateCommand);
                // The filter skips the picker that was just closed, so the newly opened one is the
                // one that gets edited.
                picker = app.WaitForShown<DialogDateTimeViewModel>(vm => vm != picker);
                picker.Date = DateTime.Today;
                picker.Time = TimeSpan.Zero;
                AppFixture.Tap(picker.SaveCommand);
                // The dialog shows dates as dd/MM/yyyy HH:mm, so the begin is compared in that
                // form.
                AppFixture.WaitUntil(() => info.BeginDateString == DateTime.Today.ToString("dd/MM/yyyy HH:mm"), "the begin shown");

                // The period ends between the last two stored readings.
                var readings = app.WaitReadings(channel, 2);
                var inPeriod = readings[readings.Count - 2];
                var after = readings[readings.Count - 1];
                // The end is the second after the last reading kept in the period: for
                // 10:15:07.400, the fraction is cut off to 10:15:07 and one second is added,
                // giving 10:15:08. The next reading has to fall after it.
                var end = inPeriod.DateTime.AddTicks(-(inPeriod.DateTime.Ticks % TimeSpan.TicksPerSecond)).AddSeconds(1);
                AppFixture.Tap(info.EditEndDateCommand);
                picker = app.WaitForShown<DialogDateTimeViewModel>(vm => vm != picker);
                picker.Date = end.Date;
                picker.Time = end.TimeOfDay;
                AppFixture.Tap(picker.SaveCommand);
                AppFixture.WaitUntil(() => info.EndDateString == end.ToString("dd/MM/yyyy HH:mm"), "the end shown");

                info.ExtractCommand();
                // The dialog is taken only once it carries a result message, that is, once the
                // extraction has finished.
                var extract = app.WaitForShown<DialogExtractUsbViewModel>(vm => vm.ResultMessage != null);
                Assert.Equal(" Извлечение завершено. \n Можете забрать карту памяти.", extract.ResultMessage);
                var rows = UsbSteps.CsvRowTimes(UsbSteps.DayFiles(uuid, DateTime.Today, "csv").Single(), channel);
                Assert.Contains(inPeriod.DateTime.ToString("HH:mm:ss"), rows);
                Assert.DoesNotContain(after.DateTime.ToString("HH:mm:ss"), rows);
                // After a safe removal, the facade no longer reports a stick.
                Assert.False(app.IoC.Resolve<IUsbFacade>().IsUsbAvailable);
                AppFixture.WaitUntil(() => main.UsbDays == -1, "the main screen without the stick");
                extract.CloseDialogCommand();

                Assert.Equal("Отсутствует", app.UsbStateText(main.UsbDays));
                AppFixture.Tap(main.OpenUsb);
                // Tapping with no stick opens nothing to wait for, so a short fixed pause stands
                // in before checking that no stick dialog appeared.
                Thread.Sleep(500);
                Assert.DoesNotContain(app.ShownViewModels, vm => vm is DialogUsbInfoViewModel);
            }
            finally
            {
                app.Device.DetachStick();
            }
        }
    }
}
