using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Registrator.Tests.Start;
using Registrator.UI.ViewModels;
using IUsbFacade = Registrator.Core.Usb.IUsbFacade;

namespace Registrator.Tests.Jobs.Updates
{
    /// <summary>The update tests' steps: an update put on the server or a stick, and the user's way to the main screen.</summary>
    internal static class UpdateSteps
    {
        /// <summary>The builds' date: 1 June 2024, 12:00 UTC.</summary>
        public const long BuildTime = 1717243200;

        /// <summary>The build date as the update dialog shows it (local time).</summary>
        public static string BuildDate => DateTimeOffset.FromUnixTimeSeconds(BuildTime).UtcDateTime.ToLocalTime().ToString("dd.MM.yyyy");

        /// <summary>A package: its files (name, bytes).</summary>
        public static (string Name, byte[] Bytes)[] Package(int seed) => new[]
        {
            ("registrator.apk", Bytes(seed, 600 * 1024)),
            ("launcher.apk", Bytes(seed + 1, 200 * 1024)),
        };

        /// <summary>
        /// Puts build <paramref name="build"/> into a folder as the update server or a stick holds it: the files and
        /// update_info.json listing them with their MD5 (of <paramref name="files"/>) and the server list.
        /// </summary>
        public static void Publish(string folder, int build, (string Name, byte[] Bytes)[] files, string serverUrl)
        {
            foreach (var (name, bytes) in files)
            {
                File.WriteAllBytes(Path.Combine(folder, name), bytes);
            }

            var info = new
            {
                build_version = build,
                build_datetime = BuildTime,
                description_url = "",
                apks = files.Select((f, i) => new
                {
                    url = f.Name,
                    md5 = Convert.ToHexString(MD5.HashData(f.Bytes)).ToLowerInvariant(),
                    bundle = "registrator." + Path.GetFileNameWithoutExtension(f.Name),
                    version = build,
                    description = "",
                    launcher = i == 1,
                }),
                server_url = new[] { new { type = "http", login = "", password = "", url = serverUrl } },
            };
            File.WriteAllText(Path.Combine(folder, "update_info.json"), JsonConvert.SerializeObject(info));
        }

        /// <summary>Empties the update server's folder (no update there).</summary>
        public static void ClearServer(this AppFixture app)
        {
            foreach (var file in Directory.GetFiles(app.UpdateServer.Folder))
            {
                File.Delete(file);
            }
        }

        /// <summary>Does what the action starts and waits for a view model of type T that was not shown before it.</summary>
        public static T Next<T>(this AppFixture app, Action action, Func<T, bool> condition = null) where T : class, IMvxViewModel
        {
            var before = app.ShownViewModels.ToList();
            action();
            return app.WaitForShown<T>(vm => !before.Contains(vm) && (condition?.Invoke(vm) ?? true));
        }

        /// <summary>The main screen, from wherever the app is (signing the admin in on the login screen if it is up).</summary>
        public static MainViewModel MainScreen(this AppFixture app)
        {
            app.CloseDialogs();
            return TopScreen(app) is LoginViewModel login ? app.SignIn(login) : app.GoToMain();
        }

        /// <summary>
        /// The admin signs in anew (the main screen's user dialog: log out, then sign in on the login screen); the
        /// new main screen checks for updates when it appears. Returns that main screen.
        /// </summary>
        public static MainViewModel SignInAgain(this AppFixture app)
        {
            var main = app.MainScreen();
            var dialog = app.Next<DialogLoginViewModel>(() => AppFixture.Tap(main.ChangeUserCommand));
            return app.SignIn(app.Next<LoginViewModel>(() => AppFixture.Tap(dialog.LogOutCommand)));
        }

        private static MainViewModel SignIn(this AppFixture app, LoginViewModel login)
        {
            AppFixture.WaitUntil(() => login.LoginFormVisibility || TopScreen(app) != login, "login form shown");
            if (TopScreen(app) != login)
            {
                return app.GoToMain();
            }

            login.SelectedUser = AppNavigation.Admin;
            login.Password.Value = AppNavigation.AdminPassword;
            return app.Next<MainViewModel>(() => AppFixture.Tap(login.SingInCommand));
        }

        private static IMvxViewModel TopScreen(AppFixture app) =>
            app.Device.Presenter.ShownViews.LastOrDefault(v => v.Kind == MvxViewKind.Activity && !v.IsStopped)?.ViewModel;

        /// <summary>A tap on a command that drops taps within two seconds of the last one.</summary>
        public static void SlowTap(MvvmCross.Commands.IMvxCommand command)
        {
            System.Threading.Thread.Sleep(1000);
            AppFixture.Tap(command);
        }

        private static byte[] Bytes(int seed, int length)
        {
            var bytes = new byte[length];
            new Random(seed).NextBytes(bytes);
            return bytes;
        }
    }

    /// <summary>A USB stick with a fresh uuid, plugged in and pulled out through the Android stand-in.</summary>
    internal sealed class Stick : IDisposable
    {
        private readonly AppFixture app;
        private readonly IUsbFacade usb;
        private bool plugged;

        private Stick(AppFixture app)
        {
            this.app = app;
            usb = app.IoC.Resolve<IUsbFacade>();
            var id = Guid.NewGuid().ToString("N").ToUpperInvariant();
            Uuid = id.Substring(0, 4) + "-" + id.Substring(4, 4);
            Path = System.IO.Path.Combine(AndroidHost.AndroidDevice.MediaPath, Uuid);
        }

        public string Uuid { get; }

        /// <summary>Its folder, /mnt/media_rw/&lt;uuid&gt;.</summary>
        public string Path { get; }

        /// <summary>Pulls out a stick left in, fills the stick's folder, plugs it in and waits until the app uses it.</summary>
        public static Stick Insert(AppFixture app, Action<string> fill)
        {
            var stick = new Stick(app);
            if (stick.usb.IsUsbAvailable)
            {
                app.Device.DetachStick();
                AppFixture.WaitUntil(() => !stick.usb.IsUsbAvailable, "no stick in");
            }

            try
            {
                Directory.CreateDirectory(stick.Path);
                fill(stick.Path);
                stick.plugged = true;
                app.Device.AttachStick(stick.Uuid);
                AppFixture.WaitUntil(() => stick.usb.UsbPath == stick.Path, "stick in use");
                return stick;
            }
            catch (TimeoutException e)
            {
                var mounted = string.Join(", ", Directory.GetDirectories(AndroidHost.AndroidDevice.MediaPath));
                stick.Dispose();
                throw new TimeoutException($"{e.Message} (the stick in use: {stick.usb.UsbPath ?? "none"}; mounted: {mounted})", e);
            }
            catch
            {
                stick.Dispose();
                throw;
            }
        }

        /// <summary>Pulls the stick out (its folder goes with it).</summary>
        public void Pull()
        {
            if (!plugged)
            {
                return;
            }

            plugged = false;
            app.Device.DetachStick();
            AppFixture.WaitUntil(() => usb.UsbPath != Path, "stick out of use");
        }

        public void Dispose()
        {
            Pull();
            if (Directory.Exists(Path))
            {
                Directory.Delete(Path, true);
            }
        }
    }
}
