using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using ModbusDevice;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;
using Registrator.Core;
using Registrator.Core.Communication;
using Registrator.Core.Models;
using Registrator.Core.Models.Managment;
using Registrator.Core.Settings;
using Registrator.Core.Templates;
using Registrator.Tests.Jobs.Measuring;
using Registrator.Tests.Start;
using Registrator.UI.Models;
using Registrator.UI.ViewModels;
using Xunit;

namespace Registrator.Tests.Jobs.Trends
{
    /// <summary>
    /// The preconditions of the trend, channel, group, alarm and journal jobs, set up once per test run through
    /// the started app's own services (the facades the module and channel screens call): a module stand-in, an
    /// input module over Modbus TCP on it, and three channels with unique names (a trend channel, one with an
    /// alarm and a warning limit, one for the channel screen's figures). The stand-in runs until the test
    /// process ends, so the channels stay readable for every test. Also the user's few steps these tests share.
    /// </summary>
    internal static class TrendsRig
    {
        public const ushort TrendRegister = 0;
        public const ushort AlarmRegister = 1;
        public const ushort StatsRegister = 2;
        public const double AlarmMax = 100;
        public const double WarningMax = 80;

        private static readonly object Sync = new object();
        private static readonly ConditionalWeakTable<IMvxCommand, StrongBox<DateTime>> Pressed = new ConditionalWeakTable<IMvxCommand, StrongBox<DateTime>>();

        public static Slave Module { get; private set; }

        public static Channel TrendChannel { get; private set; }

        public static Channel AlarmChannel { get; private set; }

        public static Channel StatsChannel { get; private set; }

        public static IEnumerable<Channel> Channels => new[] { TrendChannel, AlarmChannel, StatsChannel };

        /// <summary>
        /// Adds the module and the channels on first use, and again if they are gone (a factory reset in another
        /// test removes them); polling once a second.
        /// </summary>
        public static void Ensure(AppFixture app)
        {
            lock (Sync)
            {
                var managment = app.IoC.Resolve<IManagmentFacade>();
                var settings = app.IoC.Resolve<ISettingsFacade>();
                if (settings.RequestPeriod != 1)
                {
                    settings.SetRequestPeriod(1, false);
                }

                if (Module != null && Channels.All(c => managment.GetChannels().Data.Any(x => x.Id == c.Id && x.Name == c.Name)))
                {
                    return;
                }

                var slave = Module ?? MeasuringSetup.StartModule();
                slave.Bank.Holding[TrendRegister] = 10;
                slave.Bank.Holding[AlarmRegister] = 50;
                slave.Bank.Holding[StatsRegister] = 40;

                var tag = Guid.NewGuid().ToString("N").Substring(0, 6);
                var deviceId = MeasuringSetup.AddModule(app, slave, "Тренды " + tag,
                    MeasuringSetup.Holding("trend", TrendRegister), MeasuringSetup.Holding("alarm", AlarmRegister),
                    MeasuringSetup.Holding("stats", StatsRegister, precision: 2));

                var numbers = managment.GetEmptyNumbers().Data.Where(n => n >= 1 && n <= 32).Take(3).ToList();
                Assert.Equal(3, numbers.Count);
                TrendChannel = AddChannel(managment, "Т" + tag, deviceId, numbers[0], "trend", false);
                AlarmChannel = AddChannel(managment, "А" + tag, deviceId, numbers[1], "alarm", true);
                StatsChannel = AddChannel(managment, "С" + tag, deviceId, numbers[2], "stats", false);
                Module = slave;
                WaitReading(app, TrendChannel, 10);
                WaitReading(app, AlarmChannel, 50);
                WaitReading(app, StatsChannel, 40);
            }
        }

        /// <summary>Waits for a polling cycle in which the channel reads the value from the module.</summary>
        public static void WaitReading(AppFixture app, Channel channel, double value)
        {
            var managment = app.IoC.Resolve<IManagmentFacade>();
            var read = false;
            EventHandler<IEnumerable<Channel>> handler = (s, channels) =>
            {
                if (channels.Any(c => c.Id == channel.Id && c.ErrorCode == CommunicationErrors.None && c.DValue == value))
                {
                    read = true;
                }
            };
            managment.OnChannelsUpdated += handler;
            try
            {
                AppFixture.WaitUntil(() => read, $"channel {channel.Number} reads {value}");
            }
            finally
            {
                managment.OnChannelsUpdated -= handler;
            }
        }

        /// <summary>
        /// The main screen, signed in, on top (the shared app may be anywhere). An alarm dialog left open is
        /// acknowledged, as a user would (only that lets the main screen open the next one).
        /// </summary>
        public static MainViewModel MainScreen(AppFixture app)
        {
            foreach (var alarmDialog in app.ShownViewModels.OfType<DialogNewEventViewModel>().ToArray())
            {
                alarmDialog.ReadAll();
                AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(alarmDialog), "alarm dialog acknowledged");
            }

            var main = app.GoToMain();
            var top = app.Device.Presenter.ShownViews.Last(v => v.Kind == MvxViewKind.Activity);
            Assert.Same(main, top.ViewModel);
            return main;
        }

        /// <summary>
        /// A main screen made afresh: its user button, log out, and the admin signs in again. (A main screen whose
        /// alarm dialog was dismissed unacknowledged opens no other; a new one shows the unread alarms at once.)
        /// </summary>
        public static MainViewModel SignInAgain(AppFixture app)
        {
            var main = MainScreen(app);
            var dialog = Next<DialogLoginViewModel>(app, () => Press(main.ChangeUserCommand));
            var login = Next<LoginViewModel>(app, () => Press(dialog.LogOutCommand));
            AppFixture.WaitUntil(() => login.LoginFormVisibility, "login form shown");
            login.SelectedUser = AppNavigation.Admin;
            login.Password.Value = AppNavigation.AdminPassword;
            var fresh = Next<MainViewModel>(app, () => Press(login.SingInCommand));
            Assert.Same(fresh, app.Device.Presenter.ShownViews.Last(v => v.Kind == MvxViewKind.Activity).ViewModel);
            return fresh;
        }

        /// <summary>Does what the action starts and waits for a view model of type T that was not shown before it.</summary>
        public static T Next<T>(AppFixture app, Action action) where T : class, IMvxViewModel
        {
            var before = app.ShownViewModels.OfType<T>().ToList();
            action();
            return app.WaitForShown<T>(vm => !before.Contains(vm));
        }

        /// <summary>The tiles, shown afresh with the tiles/charts button (so they list the channels there are now).</summary>
        public static ChannelsViewModel ShowTiles(AppFixture app, MainViewModel main)
        {
            if (app.IoC.Resolve<IGroupManager>().ActualScreenType == ScreenType.Cells)
            {
                Next<TrendChannelsViewModel>(app, () => ToggleScreen(main));
            }

            var tiles = Next<ChannelsViewModel>(app, () => ToggleScreen(main));
            AppFixture.WaitUntil(() => !tiles.IsLoadingData, "tiles loaded");
            return tiles;
        }

        /// <summary>
        /// What a tile or trend list shows now: the screens refill their lists in place, on their own threads, so
        /// this takes a copy (without the slots being filled in) and the caller waits for what it expects.
        /// </summary>
        public static ChannelModel[] Shown(List<ChannelModel> channels)
        {
            try
            {
                return channels.ToArray().Where(c => c != null).ToArray();
            }
            catch (ArgumentException)
            {
                return new ChannelModel[0];
            }
        }

        /// <summary>The trends, shown afresh with the tiles/charts button, loaded and live.</summary>
        public static TrendChannelsViewModel ShowTrends(AppFixture app, MainViewModel main)
        {
            if (app.IoC.Resolve<IGroupManager>().ActualScreenType == ScreenType.Charts)
            {
                Next<ChannelsViewModel>(app, () => ToggleScreen(main));
            }

            var trends = Next<TrendChannelsViewModel>(app, () => ToggleScreen(main));
            AppFixture.WaitUntil(() => !trends.IsLoadingData && trends.ChartData.DataState == ChartDataModel.State.Live, "trends loaded");
            return trends;
        }

        /// <summary>
        /// A user's tap. The app's buttons drop a second tap within their pause (a second, two for the
        /// tiles/charts button), so a second tap of the same button waits that long; a first tap goes at once.
        /// </summary>
        public static void Press(IMvxCommand command, double pauseSeconds = 1.1)
        {
            var last = Pressed.GetOrCreateValue(command);
            var wait = last.Value.AddSeconds(pauseSeconds) - DateTime.Now;
            if (wait > TimeSpan.Zero)
            {
                Thread.Sleep(wait);
            }

            command.Execute();
            last.Value = DateTime.Now;
        }

        private static void ToggleScreen(MainViewModel main) => Press(main.ChangeScreenTypeCommand, 2.1);

        private static Channel AddChannel(IManagmentFacade managment, string name, int deviceId, int number, string parameter, bool alarm)
        {
            var init = managment.InitAddChannel();
            var result = managment.AddChannel(init, new AddChannelForm(name, deviceId, number, parameter, true, "#00FF00", "",
                0, alarm ? AlarmMax : 0, 0, alarm ? WarningMax : 0, false, alarm, false, alarm));
            Assert.False(result.IsError, result.Message);
            return managment.GetChannel(result.Data).Data;
        }
    }
}
