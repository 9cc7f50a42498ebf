using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AndroidHost;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using Registrator.Core;
using Xunit;

namespace Registrator.Tests.Start
{
    /// <summary>
    /// The app's Setup, Mvx.IoCProvider and Core's channel cache are process-wide: the job tests that use the
    /// started app join this collection, and it runs alone (not beside the Core registrator tests).
    /// </summary>
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }

    /// <summary>
    /// The app started as the AndroidHost starts it (its MainLauncher activity and lifecycle), once per test
    /// run, in a temporary data folder.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        /// <summary>The panel's factory number, in the factory data file the panel comes with.</summary>
        public const string FactoryNumber = "123456789012";

        public AppFixture()
        {
            DataPath = Directory.CreateTempSubdirectory("registrator-app").FullName;
            var info = Directory.CreateDirectory(Path.Combine(DataPath, "jalmenex", "info")).FullName;
            File.WriteAllText(Path.Combine(info, "system_settings.json"), $"{{\"factory_number\": \"{FactoryNumber}\"}}");
            // The update server's stand-in (an empty folder until a test puts an update there); the app's server
            // list, a setting read at start, names it, so no run reaches the fixed addresses in UpdateManager.
            UpdateServer = new global::UpdateServer.Server(Directory.CreateTempSubdirectory("update-server").FullName);
            UpdateServer.Start();
            var update = Directory.CreateDirectory(Path.Combine(DataPath, "jalmenex", "update")).FullName;
            File.WriteAllText(Path.Combine(update, "server_list.json"), $"[{{\"url\": \"{UpdateServer.Url}\"}}]");
            Device = AndroidDevice.Start(DataPath);
        }

        public string DataPath { get; }

        /// <summary>The update server the app's server list names; it serves its Folder.</summary>
        public global::UpdateServer.Server UpdateServer { get; }

        /// <summary>The host's side: the launcher activity, the presenter and what it has shown.</summary>
        public AndroidDevice Device { get; }

        public IMvxIoCProvider IoC => Mvx.IoCProvider;

        /// <summary>The view models of the views shown now, oldest first.</summary>
        public IReadOnlyList<IMvxViewModel> ShownViewModels => Device.Presenter.ShownViews.Select(v => v.ViewModel).ToList();

        /// <summary>Waits until a view model of type T is shown (and the condition holds for it) and returns it.</summary>
        public T WaitForShown<T>(Func<T, bool> condition = null) where T : class, IMvxViewModel
        {
            T found = null;
            WaitUntil(() => (found = ShownViewModels.OfType<T>().LastOrDefault(vm => condition?.Invoke(vm) ?? true)) != null,
                $"{typeof(T).Name} shown");
            return found;
        }

        /// <summary>A user's tap: the app's commands drop a second tap within a second, so taps come more than a second apart.</summary>
        public static void Tap(MvvmCross.Commands.IMvxCommand command)
        {
            Thread.Sleep(1100);
            command.Execute();
        }

        public static void WaitUntil(Func<bool> condition, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > Timeout)
                {
                    throw new TimeoutException($"Not within {Timeout.TotalSeconds} s: {what}");
                }

                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            // The polling would go on in the test process after this collection.
            IoC.Resolve<IManagmentFacade>().StopUpdate().Wait(Timeout);
            Device.Dispose();
            UpdateServer.Stop();
            try
            {
                Directory.Delete(UpdateServer.Folder, true);
                Directory.Delete(DataPath, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
