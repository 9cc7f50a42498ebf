/*
 * Drives CustomNavigation over a real MvvmCross navigation service whose presenter only records
 * the view models it is asked to show, and checks which screen each back or switch action lands
 * on. The services the screens take are Fake proxies. The group manager's fake reads and writes
 * the screen field, so a test can set the current screen and also see what the navigation sets.
 */
using System;
using System.Linq;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Views;
using Registrator.Core;
using Registrator.Core.Models;
using Registrator.Core.Templates;
using Registrator.Core.Users;
using Registrator.UI;
using Registrator.UI.SingleModel;
using Registrator.UI.ViewModels;
using Xunit;

namespace Registrator.Tests.UI
{
    /// <summary>
    /// Shares the Mvx collection with other tests that register into the global Mvx IoC container,
    /// so xUnit runs them one at a time rather than in parallel.
    /// </summary>
    [Collection("Mvx")]
    public class NavigationTests
    {
        private readonly RecordingPresenter presenter = new RecordingPresenter();
        private readonly IManagmentFacade managment;
        private readonly CustomNavigation navigation;
        /// <summary>
        /// Backs the fake ActualScreenType property. xUnit builds a new instance for each test, so
        /// each test starts on Cells.
        /// </summary>
        private ScreenType screen = ScreenType.Cells;

        public NavigationTests()
        {
            // Property access reaches the proxy as get_ and set_ calls, which is how the screen
            // type is routed to the field.
            var groups = Fake.Of<IGroupManager>((name, args) =>
            {
                if (name == "set_ActualScreenType") screen = (ScreenType)args[0];
                if (name == "get_ActualScreenType") return screen;
                if (name == "get_ActualGroup") return new GroupChannel();
                return null;
            });
            managment = Fake.Of<IManagmentFacade>((name, args) =>
                name == "GetGraphSettings" ? new GraphSettings(false, 0, 100, 0) : null);
            var service = new MvxNavigationService();
            navigation = new CustomNavigation(groups, service);

            // Registered in the global container so that the view models the navigation service
            // creates can resolve their services from it.
            var ioc = Mvx.IoCProvider;
            ioc.RegisterSingleton<IMvxViewPresenter>(presenter);
            ioc.RegisterSingleton<IMvxNavigationService>(service);
            ioc.RegisterSingleton<ICustomNavigation>(navigation);
            ioc.RegisterSingleton(groups);
            ioc.RegisterSingleton(managment);
            ioc.RegisterSingleton(Fake.Of<IUserManager>());
            // These two have internal members, so no proxy; the screens only keep them.
            ioc.RegisterSingleton<ITemplateManagmentFacade>(() => null);
            ioc.RegisterSingleton<IRelayManagmentFacade>(() => null);
            ioc.RegisterSingleton<ISingleModel>(new SingleModel());
        }

        /// <summary>
        /// Type of the most recent view model handed to the recording presenter.
        /// </summary>
        private Type LastShown => presenter.Shown.Last().GetType();

        [Theory]
        [InlineData(BackChannelNavigation.ChannelSettingsPage, ScreenType.Cells, typeof(ChannelsSettingViewModel))]
        [InlineData(BackChannelNavigation.MainPage, ScreenType.Cells, typeof(ChannelsViewModel))]
        [InlineData(BackChannelNavigation.MainPage, ScreenType.Charts, typeof(TrendChannelsViewModel))]
        public void Back_from_a_channel_edit_lands_on_the_screen_it_was_opened_from(BackChannelNavigation from, ScreenType actual, Type expected)
        {
            // Only the main-page case depends on the screen type: Cells leads to the tile list and
            // Charts to the trend screen.
            screen = actual;
            navigation.BackChannelNavigation = from;
            navigation.BackFromChannel(7);
            Assert.Equal(expected, LastShown);
        }

        [Fact]
        public void Back_from_a_channel_edit_opened_on_a_channel_shows_that_channel()
        {
            navigation.BackChannelNavigation = BackChannelNavigation.ChannelPage;
            navigation.BackFromChannel(7);
            Assert.Equal(typeof(ChannelViewModel), LastShown);
            // The channel number passed back, 7, is the one the channel screen asks the facade
            // for.
            Assert.Equal(7, (int)Fake.Of(managment).ArgsOf("GetChannel").Last()[0]);
        }

        [Theory]
        [InlineData(BackModuleNavigation.InputModulesSettingsPage, typeof(ModulesInputSettingViewModel))]
        [InlineData(BackModuleNavigation.OutputModulesSettings, typeof(ModulesOutputSettingViewModel))]
        [InlineData(BackModuleNavigation.ChannelsSettingPage, typeof(ChannelsSettingViewModel))]
        [InlineData(BackModuleNavigation.RelaySettings, typeof(RelaysSettingViewModel))]
        [InlineData(BackModuleNavigation.MainPage, typeof(ChannelsViewModel))]
        public void Back_from_a_module_edit_lands_on_the_screen_it_was_opened_from(BackModuleNavigation from, Type expected)
        {
            navigation.BackFromInputModule(from, true);
            Assert.Equal(expected, LastShown);
        }

        [Fact]
        public void Reversing_the_screen_flips_between_tiles_and_charts()
        {
            // Starting from Cells, the first flip goes to Charts, writes that through the group
            // manager, shows the trend screen and changes the button label. The second flip
            // restores all three.
            navigation.ReverseActualScreen();
            Assert.Equal(ScreenType.Charts, screen);
            Assert.Equal(typeof(TrendChannelsViewModel), LastShown);
            Assert.Equal("Плитка", navigation.GetScreenNameForButton());

            navigation.ReverseActualScreen();
            Assert.Equal(ScreenType.Cells, screen);
            Assert.Equal(typeof(ChannelsViewModel), LastShown);
            Assert.Equal("Графики", navigation.GetScreenNameForButton());
        }
    }
}
