// Stands in for the Android OS launching the app on the panel: it sets the app's files folder (and
// Xamarin.Essentials' data folder, and the runtime's personal folder, which on Android is the files folder)
// to the data folder, plugs in a USB-serial adapter whose line goes to a
// loopback port, creates the activity marked MainLauncher and runs its lifecycle (create, start, resume),
// and "mounts" a USB stick (the folder /mnt/media_rw/<uuid> the system would give it, and the device
// plugged in through the USB manager). The app's own code does everything else. What the presenter shows
// and what the app logs (Android.Util.Log) are written to the output, if one is given.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Activity = Android.App.Activity;
using Android.Hardware.Usb;
using Hoho.Android.UsbSerial.Driver;
using MvvmCross;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Views;

namespace AndroidHost
{
    public sealed class AndroidDevice : IDisposable
    {
        /// <summary>Where the system mounts USB sticks, one folder per stick named by its uuid.</summary>
        public const string MediaPath = "/mnt/media_rw";

        private readonly TextWriter output;
        private readonly List<MvxShownView> shown = new List<MvxShownView>();
        private TraceListener logListener;
        private string documentsDir;
        private UsbDevice stick;
        private string stickFolder;

        private AndroidDevice(string dataPath, TextWriter output)
        {
            DataPath = dataPath;
            this.output = output;
        }

        public string DataPath { get; }

        /// <summary>The launcher activity the system created.</summary>
        public Activity Launcher { get; private set; }

        /// <summary>The app's presenter (made by the app's Setup).</summary>
        public IMvxAndroidViewPresenter Presenter { get; private set; }

        /// <summary>Every view the presenter has shown, oldest first (closed ones too).</summary>
        public IReadOnlyList<MvxShownView> ShownHistory
        {
            get
            {
                lock (shown)
                {
                    return shown.ToArray();
                }
            }
        }

        /// <summary>
        /// Starts the app as the system does: once per process (the app's Setup and the IoC container are
        /// process-wide). serialPort 0 plugs in no USB-serial adapter; usbUuid null mounts no stick.
        /// </summary>
        public static AndroidDevice Start(string dataPath, string usbUuid = null, int serialPort = 0, TextWriter output = null)
        {
            var device = new AndroidDevice(Path.GetFullPath(dataPath), output);
            Directory.CreateDirectory(device.DataPath);
            Application.FilesPath = device.DataPath;
            Xamarin.Essentials.FileSystem.AppDataDirectory = device.DataPath;
            device.documentsDir = Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR");
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", device.DataPath); // Environment.SpecialFolder.Personal

            if (output != null)
            {
                device.logListener = new TextWriterTraceListener(output);
                Trace.Listeners.Add(device.logListener);
                Trace.AutoFlush = true;
            }

            if (serialPort > 0)
            {
                UsbSerialPort.ForwardPort = serialPort;
                UsbManager.Attach(new UsbDevice("/dev/bus/usb/001/002", 0x0001, 0x0001, "Generic", "USB-Serial",
                    new UsbInterface(0, UsbClass.VendorSpec, 0, 0, BulkEndpoints())));
            }

            var launcherType = Assembly.Load("Registrator.Droid").GetTypes()
                .Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            device.Launcher = (Activity)Activator.CreateInstance(launcherType, true);
            device.Launcher.PerformCreate(null);

            device.Presenter = Mvx.IoCProvider.Resolve<IMvxAndroidViewPresenter>();
            device.Presenter.ViewShown += (s, e) => device.OnShown(e.View);
            device.Presenter.ViewClosed += (s, e) => device.output?.WriteLine($"closed: {e.View.ViewModel.GetType().Name} ({e.View.View.GetType().Name})");
            device.Launcher.PerformStart();
            device.Launcher.PerformResume();
            (device.Launcher as MvxSplashScreenActivity)?.AppStartTask?.ContinueWith(
                t => device.output?.WriteLine($"app start failed: {t.Exception}"),
                System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);

            if (usbUuid != null)
            {
                device.AttachStick(usbUuid);
            }

            return device;
        }

        /// <summary>"Mounts" a stick: its folder /mnt/media_rw/&lt;uuid&gt; and the device plugged in through the USB manager.</summary>
        public void AttachStick(string usbUuid)
        {
            stickFolder = Path.Combine(MediaPath, usbUuid);
            // Android keeps only mounted volumes there: a folder an app wrote after its stick was pulled goes.
            foreach (var unmounted in Directory.Exists(MediaPath) ? Directory.GetDirectories(MediaPath) : new string[0])
            {
                if (unmounted != stickFolder)
                {
                    Directory.Delete(unmounted, true);
                }
            }

            Directory.CreateDirectory(stickFolder);
            stick = new UsbDevice("/dev/bus/usb/001/003", 0x0001, 0x0002, "Generic", "Flash Disk",
                new UsbInterface(0, UsbClass.MassStorage, 0x06, 0x50, BulkEndpoints()));
            UsbManager.Attach(stick);
        }

        /// <summary>Unplugs the stick, if one is in, and removes its mount folder.</summary>
        public void DetachStick()
        {
            if (stick != null)
            {
                UsbManager.Detach(stick);
                Directory.Delete(stickFolder, true);
                stick = null;
            }
        }

        /// <summary>Unplugs the stick and removes its mount folder; stops writing the app's log.</summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", documentsDir);
            DetachStick();

            if (logListener != null)
            {
                Trace.Listeners.Remove(logListener);
                logListener = null;
            }
        }

        private static UsbEndpoint[] BulkEndpoints() => new[]
        {
            new UsbEndpoint(0x81, UsbAddressing.XferBulk, 512),
            new UsbEndpoint(0x02, UsbAddressing.XferBulk, 512),
        };

        private void OnShown(MvxShownView view)
        {
            lock (shown)
            {
                shown.Add(view);
            }

            output?.WriteLine($"screen: {view.ViewModel.GetType().Name} ({view.Kind} {view.View.GetType().Name})");
        }
    }
}
