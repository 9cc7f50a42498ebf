using System.IO;
using System.Linq;
using Registrator.UI.Services;
using Registrator.UI.ViewModels;
using Xunit;

namespace Registrator.Tests.Start
{
    [Collection("App")]
    public class StartTests
    {
        private readonly AppFixture app;

        public StartTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>The launcher runs Setup, which opens the databases in the data folder, and the app starts at the login screen offering the built-in admin.</summary>
        [Fact]
        public void Start_ShowsLoginScreenWithBuiltInAdmin_DatabasesInDataFolder()
        {
            var login = app.WaitForShown<LoginViewModel>(vm => vm.LoginFormVisibility);

            Assert.IsType<LoginViewModel>(app.Device.ShownHistory.First().ViewModel);
            Assert.Contains("Администратор", login.Users);
            var paths = app.IoC.Resolve<IPathService>();
            foreach (var db in new[] { paths.DeviceDbPath, paths.ChannelDbPath, paths.ChannelConfDbPath, paths.DataDbPath, paths.RelayConfDbPath, paths.RelayDataDbPath })
            {
                Assert.True(File.Exists(db), db);
                Assert.StartsWith(app.DataPath, Path.GetFullPath(db));
            }
        }
    }
}
