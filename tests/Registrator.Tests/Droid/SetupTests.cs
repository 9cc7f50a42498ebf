using System;
using System.IO;
using System.Linq;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters;
using Registrator.Core;
using Registrator.Core.EventLog;
using Registrator.Core.Manager;
using Registrator.Core.Service;
using Registrator.Core.Settings;
using Registrator.Core.Templates;
using Registrator.Core.Usb;
using Registrator.Core.Users;
using Registrator.Droid;
using Registrator.Droid.Activities;
using Registrator.Droid.Services;
using Registrator.Tests.Start;
using Registrator.UI;
using Registrator.UI.Services;
using Registrator.UI.SingleModel;
using Registrator.UI.ViewModels;
using Xunit;

namespace Registrator.Tests.Droid
{
    /// <summary>
    /// The app's Setup is run once per process, by the launcher the App collection starts in a temporary data
    /// folder (Application.FilesPath and FileSystem.AppDataDirectory); these tests read what it built.
    /// </summary>
    [Collection("App")]
    public class SetupTests
    {
        private readonly AppFixture app;

        public SetupTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Setup's phases on the stand-in: the databases are opened in the data folder, every service the view
        /// models take is registered, and the app start shows LoginViewModel in LoginActivity.
        /// </summary>
        [Fact]
        public void Setup_OpensDatabasesInDataFolder_RegistersServices_StartShowsLoginActivity()
        {
            AppFixture.WaitUntil(() => app.Device.ShownHistory.Any(v => v.ViewModel is LoginViewModel), "LoginViewModel shown");

            Assert.IsType<Setup>(MvxAndroidSetup.Instance);
            var login = app.Device.ShownHistory.First(v => v.ViewModel is LoginViewModel);
            Assert.Equal(MvxViewKind.Activity, login.Kind);
            Assert.IsType<LoginActivity>(login.View);

            var paths = Assert.IsType<PathService>(app.IoC.Resolve<IPathService>());
            // Ten stores: the trigger store shares the event data file.
            foreach (var db in new[] { paths.DeviceDbPath, paths.ChannelDbPath, paths.ChannelConfDbPath, paths.DataDbPath, paths.RelayConfDbPath,
                         paths.RelayDataDbPath, paths.EventDataDbPath, paths.AlarmDbPath, paths.UserDbPath })
            {
                Assert.True(File.Exists(db), db);
                Assert.StartsWith(app.DataPath, Path.GetFullPath(db));
            }

            foreach (var service in new[]
                     {
                         typeof(IDataControlService), typeof(ISystemSettings), typeof(ISingleModel), typeof(ITemplateManagmentFacade),
                         typeof(IRelayManagmentFacade), typeof(ISettingsFacade), typeof(IUsbFacade), typeof(IEventLogFacade),
                         typeof(IRegistratorManager), typeof(IManagmentFacade), typeof(IGroupManager), typeof(IUpdateManager),
                         typeof(IAlarmManager), typeof(IUserManager), typeof(IActualVersionManager), typeof(ISystemLog), typeof(IStoreEventLog),
                         typeof(IRegistratorEventLog), typeof(IMainEventLog), typeof(IFileService), typeof(IPathService), typeof(IOsService),
                         typeof(ITimeService), typeof(INetworkService), typeof(IUsbFormatService), typeof(ICustomNavigation),
                         typeof(IMvxNavigationService),
                     })
            {
                Assert.True(app.IoC.CanResolve(service), service.Name);
            }

            Assert.IsType<UsbFacade>(app.IoC.Resolve<IUsbFacade>());
        }
    }
}
