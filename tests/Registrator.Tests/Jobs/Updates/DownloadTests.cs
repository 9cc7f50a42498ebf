using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DALMELIO.Updater;
using Newtonsoft.Json.Linq;
using Registrator.Core;
using Registrator.Core.Manager;
using Registrator.Core.Settings;
using Registrator.Core.Users;
using Registrator.Tests.Start;
using Registrator.UI.ViewModels;
using Xunit;
using IUsbFacade = Registrator.Core.Usb.IUsbFacade;
using JavaSystem = Java.Lang.JavaSystem;

namespace Registrator.Tests.Jobs.Updates
{
    [Collection("App")]
    public class DownloadTests
    {
        private readonly AppFixture app;

        public DownloadTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Download from the server: with the server not answering, the download dialog ends in its error
        /// with the retry; retried with a file whose checksum does not match, in the error again; retried with the
        /// right file, the files come with progress into the update folder, checked. Install later keeps them: the
        /// update dialog then offers to install the server's build.
        /// </summary>
        [Fact]
        public void DownloadFromServer_ErrorsEndInRetry_ThenFilesWithProgress_InstallLaterKeepsThem()
        {
            var updates = app.IoC.Resolve<IUpdateManager>();
            var build = updates.BuildVersion + 10;
            var package = UpdateSteps.Package(10);
            var folder = Path.Combine(app.DataPath, "jalmenex", "update", build.ToString());
            var serverDown = false;
            try
            {
                UpdateSteps.Publish(app.UpdateServer.Folder, build, package, app.UpdateServer.Url);
                var main = app.SignInAgain();
                AppFixture.WaitUntil(() => main.HaveUpdate && updates.VersionOnServer.info?.BuildVersion == build, "update checked");
                var offer = app.Next<DialogNewUpdateViewModel>(() => AppFixture.Tap(main.OpenUpdateCommand));
                Assert.Equal("Скачать со сервера", offer.PositiveText);

                // The server does not answer.
                app.UpdateServer.Stop();
                serverDown = true;
                var download = app.Next<DialogProgressDownloadViewModel>(offer.PositiveClick);
                AppFixture.WaitUntil(() => download.IsError, "download error");
                Assert.False(download.IsFinish);
                Assert.False(File.Exists(Path.Combine(folder, "update_info.json")));

                // It answers, but a file is not the one its checksum names.
                app.UpdateServer.Start();
                serverDown = false;
                File.WriteAllBytes(Path.Combine(app.UpdateServer.Folder, package[1].Name), UpdateSteps.Package(11)[1].Bytes);
                UpdateSteps.SlowTap(download.TryAgainDialogCommand);
                AppFixture.WaitUntil(() => download.IsError, "download error");
                Assert.False(download.IsFinish);
                Assert.False(File.Exists(Path.Combine(folder, "update_info.json")));

                // The right file.
                File.WriteAllBytes(Path.Combine(app.UpdateServer.Folder, package[1].Name), package[1].Bytes);
                var progress = Watch(download);
                UpdateSteps.SlowTap(download.TryAgainDialogCommand);
                AppFixture.WaitUntil(() => download.IsFinish, "download finished");
                Assert.Equal("Загрузка завершена", download.DownloadProgress);
                Assert.Equal(100, download.CurrentProgress);
                Assert.Contains(progress, p => p > 0 && p < 100);
                foreach (var (name, bytes) in package)
                    Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(folder, name)));

                // Install later.
                AppFixture.Tap(download.InstallLaterDialogCommand);
                AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(download), "download dialog closed");
                Assert.NotEqual(build, updates.BuildVersion);
                var again = app.Next<DialogNewUpdateViewModel>(() => AppFixture.Tap(main.OpenUpdateCommand));
                Assert.Equal("Установить", again.PositiveText);
                foreach (var (name, bytes) in package)
                    Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(folder, name)));
                again.NegativeClick();
                AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(again), "update dialog closed");
            }
            finally
            {
                if (serverDown)
                    app.UpdateServer.Start();
                app.ClearServer();
            }
        }

        /// <summary>
        /// Download from the stick: a file whose checksum does not match ends in the dialog's error with the
        /// retry; with the right file the retry copies the files with progress into the update folder, checked.
        /// Install now hands the build to the panel's installer as the app does: it writes the new build into its
        /// version file next to the package and closes the app (logs out, stops, Android's exit).
        /// </summary>
        [Fact]
        public void DownloadFromStick_ChecksumErrorEndsInRetry_ThenFilesWithProgress_InstallNow()
        {
            var updates = app.IoC.Resolve<IUpdateManager>();
            var build = updates.BuildVersion + 20;
            var package = UpdateSteps.Package(20);
            var folder = Path.Combine(app.DataPath, "jalmenex", "update", build.ToString());
            var exits = new ConcurrentQueue<int>();
            var exitHandler = JavaSystem.ExitHandler;
            var main = app.MainScreen();
            try
            {
                using var stick = Stick.Insert(app, path =>
                {
                    UpdateSteps.Publish(path, build, package, app.UpdateServer.Url);
                    File.WriteAllBytes(Path.Combine(path, package[0].Name), UpdateSteps.Package(21)[0].Bytes);
                });
                AppFixture.WaitUntil(() => main.HaveUpdate && updates.VersionOnUsb.info?.BuildVersion == build, "stick checked");
                var offer = app.Next<DialogNewUpdateViewModel>(() => AppFixture.Tap(main.OpenUpdateCommand));
                Assert.Equal("Скачать с накопителя", offer.UsbPositiveText);

                var download = app.Next<DialogProgressDownloadFromUsbViewModel>(offer.UsbPositiveClick);
                AppFixture.WaitUntil(() => download.IsError, "download error");
                Assert.False(download.IsFinish);
                Assert.False(File.Exists(Path.Combine(folder, "update_info.json")));

                File.WriteAllBytes(Path.Combine(stick.Path, package[0].Name), package[0].Bytes);
                var progress = Watch(download);
                UpdateSteps.SlowTap(download.TryAgainDialogCommand);
                AppFixture.WaitUntil(() => download.IsFinish, "download finished");
                Assert.Equal("Загрузка завершена", download.DownloadProgress);
                Assert.Equal(100, download.CurrentProgress);
                Assert.Contains(progress, p => p > 0 && p < 100);
                foreach (var (name, bytes) in package)
                    Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(folder, name)));

                // Install now.
                JavaSystem.ExitHandler = exits.Enqueue;
                AppFixture.Tap(download.InstallNowDialogCommand);
                AppFixture.WaitUntil(() => !exits.IsEmpty, "app closed");
                Assert.Equal(0, exits.Single());
                var version = JObject.Parse(File.ReadAllText(Path.Combine(app.DataPath, "jalmenex", "update", "actual_version.json")));
                Assert.Equal(build, (int)version["new_version"]);
                Assert.Equal(build, updates.BuildVersion);
                Assert.False(app.IoC.Resolve<IUserManager>().IsLogged);
                Assert.Contains(app.Device.ShownHistory, v => v.ViewModel is DialogProgressViewModel);
            }
            finally
            {
                JavaSystem.ExitHandler = exitHandler;
                if (!exits.IsEmpty)
                {
                    // The app starts again after the install, as the panel starts it: polling and archiving run,
                    // and the admin signs in.
                    app.IoC.Resolve<IManagmentFacade>().StartUpdate(app.IoC.Resolve<ISettingsFacade>());
                    app.IoC.Resolve<IUsbFacade>().StartTimer();
                    app.SignInAgain();
                }
            }
        }

        /// <summary>
        /// While a download from the server and one from the stick run, every further download of either kind is
        /// refused as in progress, not only the first.
        /// </summary>
        [Fact]
        public void WhileDownloadsRun_EveryFurtherDownloadIsRefused()
        {
            var updates = app.IoC.Resolve<IUpdateManager>();
            using var running = new CountdownEvent(2);
            using var release = new ManualResetEventSlim();
            void Hold(int current, int length)
            {
                running.Signal();
                release.Wait();
            }

            var fromServer = Task.Run(() => updates.Download(new Progress<int>(), CancellationToken.None, Hold));
            var fromStick = Task.Run(() => updates.DownloadFromUsb(new Progress<int>(), CancellationToken.None, Hold));
            try
            {
                Assert.True(running.Wait(AppFixture.Timeout), "both downloads running");
                for (var i = 0; i < 2; i++)
                {
                    Assert.Equal(DownloadUpdateError.DownloadingProgress, updates.Download(new Progress<int>(), CancellationToken.None, (c, l) => { }).Result.ErrorCode);
                    Assert.Equal(DownloadUpdateError.DownloadingProgress, updates.DownloadFromUsb(new Progress<int>(), CancellationToken.None, (c, l) => { }).Result.ErrorCode);
                }
            }
            finally
            {
                release.Set();
                Task.WhenAll(fromServer, fromStick).ContinueWith(_ => { }).Wait(AppFixture.Timeout);
            }
        }

        /// <summary>The progress values the dialog shows from now on.</summary>
        private static ConcurrentQueue<int> Watch(DialogProgressDownloadViewModel download) => Watch(download, () => download.CurrentProgress);

        private static ConcurrentQueue<int> Watch(DialogProgressDownloadFromUsbViewModel download) => Watch(download, () => download.CurrentProgress);

        private static ConcurrentQueue<int> Watch(System.ComponentModel.INotifyPropertyChanged dialog, System.Func<int> current)
        {
            var values = new ConcurrentQueue<int>();
            dialog.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "CurrentProgress")
                    values.Enqueue(current());
            };
            return values;
        }
    }
}
