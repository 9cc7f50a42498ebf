using System.Linq;
using Registrator.Core.Manager;
using Registrator.Tests.Start;
using Registrator.UI.ViewModels;
using Xunit;

namespace Registrator.Tests.Jobs.Updates
{
    [Collection("App")]
    public class CheckTests
    {
        private readonly AppFixture app;

        public CheckTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Check: the main screen checks the update server (the stand-in its server list names) and the stick
        /// when it appears. With the running build on the server and a newer one on the stick, the update dialog
        /// says the server has none newer and shows the stick's build; with the stick pulled out it says the stick
        /// has none. With a newer build on the server, it shows it.
        /// </summary>
        [Fact]
        public void UpdateDialog_ShowsNewerBuildsOnServerAndStick_SaysSoWhenNoneIsNewer()
        {
            var updates = app.IoC.Resolve<IUpdateManager>();
            var current = updates.BuildVersion;
            try
            {
                UpdateSteps.Publish(app.UpdateServer.Folder, current, UpdateSteps.Package(1), app.UpdateServer.Url);
                using (var stick = Stick.Insert(app, path => UpdateSteps.Publish(path, current + 2, UpdateSteps.Package(2), app.UpdateServer.Url)))
                {
                    var main = app.SignInAgain();
                    AppFixture.WaitUntil(() => main.HaveUpdate && updates.VersionOnServer.info?.BuildVersion == current, "update checked");

                    var dialog = app.Next<DialogNewUpdateViewModel>(() => AppFixture.Tap(main.OpenUpdateCommand));
                    Assert.Equal("Новая версия на сервере отсутствует", dialog.Version);
                    Assert.False(dialog.BuildAvailable);
                    Assert.Equal($"Версия на usb-накопителе: {current + 2} ({UpdateSteps.BuildDate})", dialog.UsbVersion);
                    Assert.True(dialog.UsbBuildAvailable);
                    Assert.Equal("Скачать с накопителя", dialog.UsbPositiveText);

                    stick.Pull();
                    AppFixture.WaitUntil(() => dialog.UsbVersion == "Версия на usb-накопителе: отсутствует", "stick's build gone");
                    Assert.False(dialog.UsbBuildAvailable);
                    dialog.NegativeClick();
                    AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(dialog), "update dialog closed");
                }

                UpdateSteps.Publish(app.UpdateServer.Folder, current + 1, UpdateSteps.Package(3), app.UpdateServer.Url);
                var next = app.SignInAgain();
                AppFixture.WaitUntil(() => next.HaveUpdate && updates.VersionOnServer.info?.BuildVersion == current + 1, "update checked");

                var shown = app.Next<DialogNewUpdateViewModel>(() => AppFixture.Tap(next.OpenUpdateCommand));
                Assert.Equal($"Версия на сервере: {current + 1} ({UpdateSteps.BuildDate})", shown.Version);
                Assert.True(shown.BuildAvailable);
                Assert.Equal("Скачать со сервера", shown.PositiveText);
                Assert.Equal("Версия на usb-накопителе: отсутствует", shown.UsbVersion);
                shown.NegativeClick();
                AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(shown), "update dialog closed");
            }
            finally
            {
                app.ClearServer();
            }
        }
    }
}
