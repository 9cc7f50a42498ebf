using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.Lang;
using MvvmCross.Platforms.Android.Presenters;
using Registrator.Core;
using Registrator.Core.Extensions;
using Registrator.Core.Settings;
using Registrator.Core.Usb;
using Registrator.Core.Users;
using Registrator.Droid;
using Registrator.Droid.Activities;
using Registrator.Droid.Customs;
using Registrator.Tests.Start;
using Registrator.UI.ViewModels;
using Xamarin.Essentials;
using Xunit;

namespace Registrator.Tests.Jobs.Shell
{
    /// <summary>The main screen's shell (toggle, status bar, battery, shutdown and reboot).</summary>
    [Collection("App")]
    public class ShellTests
    {
        private readonly AppFixture app;

        public ShellTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// The toggle shows the other content (tiles or charts) in place of the first and names the type it switches
        /// to; a second tap goes back. Back from a page shows the current content alone again.
        /// </summary>
        [Fact]
        public void ScreenToggle_SwitchesContentAndButtonLabel()
        {
            var main = app.MainScreen();
            var chartsShown = main.ScreenType == "Плитка";

            foreach (var charts in new[] { !chartsShown, chartsShown })
            {
                var before = app.ShownViewModels.ToList();
                Thread.Sleep(1000); // the toggle drops a second tap within 2 s
                AppFixture.Tap(main.ChangeScreenTypeCommand);

                AppFixture.WaitUntil(() => app.ShownViewModels.Any(vm => !before.Contains(vm) &&
                    (charts ? vm is TrendChannelsViewModel : vm is ChannelsViewModel)), charts ? "charts shown" : "tiles shown");
                Assert.Equal(charts ? "Плитка" : "Графики", main.ScreenType);
                var content = charts ? typeof(TrendChannelsViewModel) : typeof(ChannelsViewModel);
                Assert.IsType(content, Assert.Single(app.MainContent(main)));

                var journal = app.Next<EventLogsViewModel>(() => AppFixture.Tap(main.OpenEventLogCommand));
                AppFixture.Tap(journal.BackCommand);
                AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(journal), "back from the journal");
                Assert.IsType(content, Assert.Single(app.MainContent(main)));
            }
        }

        /// <summary>
        /// The status bar: the clock and date, the signed-in user, the days left on a stick plugged in (none: -1), and
        /// the battery's level, or the charging icon while charging, as the device reports them.
        /// </summary>
        [Fact]
        public void StatusBar_ShowsClockDateUserStickDaysAndBattery()
        {
            var main = app.MainScreen();
            var battery = app.Screen(main).FindViewById<BatteryView>(Resource.Id.battery);
            var level = battery.FindViewById<ProgressBar>(Resource.Id.battery_level);
            var charging = battery.FindViewById<ImageView>(Resource.Id.battery_level_charge);

            AppFixture.WaitUntil(() => main.Time == DateTime.Now.ToString("HH:mm"), "clock shown");
            Assert.Equal(DateTime.Now.ToString("dd.MM.yyyy"), main.Date);
            Assert.Equal(app.IoC.Resolve<IUserManager>().ActualUser.Name, main.UserName);

            try
            {
                Battery.Set(0.37, BatteryState.Discharging, BatteryPowerSource.AC);
                Assert.Equal((ViewStates.Visible, 37, ViewStates.Gone), (level.Visibility, level.Progress, charging.Visibility));
                Battery.Set(0.38, BatteryState.Charging, BatteryPowerSource.AC);
                Assert.Equal((ViewStates.Gone, ViewStates.Visible), (level.Visibility, charging.Visibility));
            }
            finally
            {
                Battery.Set(1.0, BatteryState.Full, BatteryPowerSource.AC);
            }

            app.Device.DetachStick(); // one another test left in
            AppFixture.WaitUntil(() => main.UsbDays == -1, "no stick shown");
            var uuid = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant().Insert(4, "-");
            var usb = app.IoC.Resolve<IUsbFacade>();
            var written = false;
            EventHandler<Jalmenex.Base.Result<bool, SyncError>> onWritten = (s, e) => written = true;
            usb.OnSyncResult += onWritten;
            try
            {
                app.Device.AttachStick(uuid);
                AppFixture.WaitUntil(() => usb.GetConnectedUsb().Data?.Uuid == uuid && main.UsbDays > 0, "stick's days shown");
                var days = usb.GetConnectedUsb().Data.FreeSpace.CalculateDays(app.IoC.Resolve<IManagmentFacade>(), app.IoC.Resolve<ISettingsFacade>(), usb);
                Assert.Equal(days, main.UsbDays);
            }
            finally
            {
                // Pulled out once the archive the app writes on plugging in is done (else the write makes the folder again).
                SpinWait.SpinUntil(() => written, AppFixture.Timeout);
                usb.OnSyncResult -= onWritten;
                app.Device.DetachStick();
            }

            AppFixture.WaitUntil(() => main.UsbDays == -1, "no stick shown");
            app.CloseDialogs();
        }

        /// <summary>
        /// The menu's power button asks first (nothing is asked of the system until the answer); "Перезагрузка" asks the
        /// power manager for a reboot, "Выключение" runs the system's power-off command. The stand-in only records them,
        /// so the test puts back what the app stops before powering off (polling, the stick timer, the sign-in).
        /// </summary>
        [Fact]
        public void PowerButton_AsksFirst_ThenRebootsOrShutsDownThroughTheSystem()
        {
            var main = app.MainScreen();
            var reboots = PowerManager.RebootRequests.Count;
            var commands = Runtime.ExecutedCommands.Count;

            var question = app.Next<QuestionDialogViewModel>(() => AppFixture.Tap(main.PowerOffCommand));
            Assert.Equal(("reboot", "Завершение работы", "Выключение", "Перезагрузка"),
                (question.Model.Key, question.Model.Message, question.Model.PositiveText, question.Model.NegativeText));
            Thread.Sleep(500);
            Assert.Equal((reboots, commands), (PowerManager.RebootRequests.Count, Runtime.ExecutedCommands.Count));

            question.NegativeClick();
            AppFixture.WaitUntil(() => PowerManager.RebootRequests.Count > reboots, "reboot asked for");
            Assert.Equal("user action", PowerManager.RebootRequests.Last());
            Assert.DoesNotContain(Runtime.ExecutedCommands.Skip(commands), IsShutdown);
            app.PowerBackOn();

            question = app.Next<QuestionDialogViewModel>(() => AppFixture.Tap(main.PowerOffCommand));
            question.PositiveClick();
            AppFixture.WaitUntil(() => Runtime.ExecutedCommands.Skip(commands).Any(IsShutdown), "shutdown command run");
            Assert.Equal(reboots + 1, PowerManager.RebootRequests.Count);
            app.PowerBackOn();
        }

        /// <summary>
        /// On battery (mains lost) the app offers to shut down and starts its 10-minute shutdown countdown; mains power
        /// back stops the countdown, and nothing was asked of the system.
        /// </summary>
        [Fact]
        public void MainsPowerLost_StartsShutdownCountdown_PowerBackStopsIt()
        {
            var main = app.MainScreen();
            var countdown = (System.Timers.Timer)typeof(MainViewModel).GetField("timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
            var commands = Runtime.ExecutedCommands.Count;
            Assert.False(countdown.Enabled);

            try
            {
                var message = app.Next<MessageDialogViewModel>(() => Battery.Set(0.9, BatteryState.Discharging, BatteryPowerSource.Battery));
                Assert.Equal(("Сетевое питание отключено", "Выключить"), (message.Message, message.ButtonText));
                Assert.True(countdown.Enabled);
                Assert.Equal(600000, countdown.Interval);

                Battery.Set(0.9, BatteryState.Charging, BatteryPowerSource.AC);
                Assert.False(countdown.Enabled);
            }
            finally
            {
                Battery.Set(1.0, BatteryState.Full, BatteryPowerSource.AC);
            }

            Assert.DoesNotContain(Runtime.ExecutedCommands.Skip(commands), IsShutdown);
            app.CloseDialogs();
        }

        private static bool IsShutdown(string[] command) => command.SequenceEqual(new[] { "svc", "power", "shutdown" });
    }

    /// <summary>The steps the shell and network tests share.</summary>
    internal static class ShellSteps
    {
        /// <summary>The main screen, signing in as the admin first when the login screen is the one shown.</summary>
        public static MainViewModel MainScreen(this AppFixture app)
        {
            if (app.Device.Presenter.ShownViews.LastOrDefault(v => v.Kind == MvxViewKind.Activity && !v.IsStopped)?.ViewModel is LoginViewModel login)
            {
                app.CloseDialogs();
                AppFixture.WaitUntil(() => login.LoginFormVisibility, "login form shown");
                login.SelectedUser = AppNavigation.Admin;
                login.Password.Value = AppNavigation.AdminPassword;
                return app.Next<MainViewModel>(() => AppFixture.Tap(login.SingInCommand));
            }

            return app.GoToMain();
        }

        /// <summary>The activity showing the view model.</summary>
        public static MainActivity Screen(this AppFixture app, MainViewModel main) =>
            (MainActivity)app.Device.Presenter.ShownViews.Last(v => v.Kind == MvxViewKind.Activity && v.ViewModel == main).View;

        /// <summary>The view models of the fragments shown in the main screen.</summary>
        public static MvvmCross.ViewModels.IMvxViewModel[] MainContent(this AppFixture app, MainViewModel main) =>
            app.Device.Presenter.ShownViews.Where(v => v.Kind == MvxViewKind.Fragment && v.Host?.ViewModel == main).Select(v => v.ViewModel).ToArray();

        /// <summary>Does what the action starts and waits for a view model of type T that was not shown before it.</summary>
        public static T Next<T>(this AppFixture app, Action action) where T : class, MvvmCross.ViewModels.IMvxViewModel
        {
            var before = app.ShownViewModels.ToList();
            action();
            return app.WaitForShown<T>(vm => !before.Contains(vm));
        }

        /// <summary>
        /// What a power-off or reboot stops before it asks the system (the stand-in only records the request): the
        /// polling, the stick's archiving timer and the sign-in. Put back as the app's start would have them.
        /// </summary>
        public static void PowerBackOn(this AppFixture app)
        {
            AppFixture.WaitUntil(() => !app.ShownViewModels.OfType<DialogProgressViewModel>().Any(), "progress closed");
            app.IoC.Resolve<IManagmentFacade>().StartUpdate(app.IoC.Resolve<ISettingsFacade>());
            app.IoC.Resolve<IUsbFacade>().StartTimer();
            var users = app.IoC.Resolve<IUserManager>();
            if (!users.IsLogged)
            {
                users.SetUser(users.ActualUser);
            }
        }
    }
}
