/*
 * Tests the export controller end to end. It builds the controller over store files in a temporary
 * folder, attaches a mass-storage device through UsbManager whose mount point is a folder named
 * like a volume id, and waits for the listener callbacks. It then checks which day files an export
 * of a period writes. Without a device, the sync and both Extract overloads report the missing
 * flash drive. Dispose detaches the device, gives an inited controller a context that registers no
 * receiver, deletes the mount and temp folders, and restores HOME.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Hardware.Usb;
using Jalmenex.Base;
using Registrator.DAL;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Importer;
using Registrator.DAL.Sync;
using Registrator.Export;
using Registrator.Export.Manager;
using UsbFlash.Android;
using UsbFlash.Android.Data;
using Xunit;

namespace Registrator.Tests.Export
{
    /// <summary>
    /// Both tests change the process-wide HOME variable, so the tests in this collection must not
    /// run in parallel.
    /// </summary>
    [CollectionDefinition("Export personal folder", DisableParallelization = true)]
    public class ExportPersonalFolderCollection
    {
    }

    /// <summary>The controller's personal folder is HOME here, which these tests point at a temporary folder.</summary>
    [Collection("Export personal folder")]
    public class ExportControllerTests : IDisposable
    {
        private readonly string root = Directory.CreateTempSubdirectory("export").FullName;
        /// <summary>
        /// The previous HOME value, which Dispose restores.
        /// </summary>
        private readonly string home = Environment.GetEnvironmentVariable("HOME");
        /// <summary>
        /// The mount path ends in eight upper-case hex characters of a new GUID with a dash after
        /// the fourth, for example 1A2B-3C4D. Its file name is the id the listener must report.
        /// </summary>
        private readonly string stick = Path.Combine("/mnt/media_rw", Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant().Insert(4, "-"));
        private readonly Listener listener = new Listener();
        /// <summary>
        /// Set only when a test attaches a device, so Dispose detaches only that device.
        /// </summary>
        private UsbDevice device;
        /// <summary>
        /// Set only by the test that calls Init, so Dispose resets the context only on an inited
        /// controller.
        /// </summary>
        private Registrator.Export.UsbDeviceController initedController;

        // The period: from 09:00 three days ago to 18:00 two days ago.
        private static readonly DateTime Begin = DateTime.Today.AddDays(-3).AddHours(9);
        /// <summary>
        /// The period spans two calendar dates, so the export should produce one file for each.
        /// </summary>
        private static readonly DateTime End = DateTime.Today.AddDays(-2).AddHours(18);

        public ExportControllerTests()
        {
            // The controller keeps its export folders in the app's personal folder (HOME here).
            Environment.SetEnvironmentVariable("HOME", root);
        }

        /// <summary>
        /// Detaching runs first, then the context is replaced, and only then are the folders
        /// deleted.
        /// </summary>
        public void Dispose()
        {
            if (device != null)
                UsbManager.Detach(device);
            // Takes the controller's USB receiver out of the process-wide broadcast list.
            initedController?.SetContextWrapper(new NoReceiverContext(), false).Wait();
            if (Directory.Exists(stick))
                Directory.Delete(stick, true);
            Environment.SetEnvironmentVariable("HOME", home);
            Directory.Delete(root, true);
        }

        private Registrator.Export.UsbDeviceController Controller()
        {
            // The stores are opened at construction, so the channel and readings can be written
            // straight away.
            var channels = new ChannelDbManager(Path.Combine(root, "channel.db"), isOpened: true);
            channels.Create(new ChannelConfData(1, "T1", 1, "°C", "value", Begin.AddDays(-1).Ticks, -50, 150, -40, 140));
            var data = new DataDbManager(Path.Combine(root, "data.db"), isOpened: true);
            // Four readings: one hour before Begin, one hour after Begin, six hours before End,
            // and one day after End. Only the middle two fall in the period, one on each of its
            // two days.
            foreach (var (at, value) in new[] { (Begin.AddHours(-1), 1.5), (Begin.AddHours(1), 2.5), (End.AddHours(-6), 3.5), (End.AddDays(1), 4.5) })
                data.Create(new ChannelData(1, at.Ticks, value));

            // ConfDbManager gets only the channel store. The data sync configuration asks for CSV,
            // so day files end in .csv.
            return new Registrator.Export.UsbDeviceController(listener, listener,
                new RegistratorInfo("SN-1", "00:11:22:33:44:55", "1.0", "Рег-1"),
                new ConfDbManager(channels, null, null, null),
                data,
                new DataConfDbManager(Path.Combine(root, "dataconf.db"), isOpened: true),
                new EventDataDbManager(Path.Combine(root, "event.db"), isOpened: true),
                dataConf: new SdDataSyncConf(null, FileType.csv));
        }

        [Fact]
        public async Task Export_of_a_period_writes_the_files_of_its_days_to_the_attached_stick_and_extracts_it()
        {
            var controller = initedController = Controller();
            // Init takes the app context and must succeed before the stick is attached.
            Assert.False((await controller.Init(Android.App.Application.Context)).IsError);

            // The stick: a mass-storage device (SCSI, bulk-only) plugged in, mounted at /mnt/media_rw/<uuid>.
            Directory.CreateDirectory(stick);
            // Mass-storage class with SCSI subclass 0x06 and bulk-only protocol 0x50, plus one
            // bulk IN endpoint (0x81) and one bulk OUT endpoint (0x02) of 512 bytes.
            device = new UsbDevice("/dev/bus/usb/001/042", 0x0781, 0x5567, "SanDisk", "Cruzer",
                new UsbInterface(0, UsbClass.MassStorage, 0x06, 0x50,
                    new UsbEndpoint(0x81, UsbAddressing.XferBulk, 512), new UsbEndpoint(0x02, UsbAddressing.XferBulk, 512)));
            UsbManager.Attach(device);
            var uuid = Path.GetFileName(stick);
            // Attached completes with the device data, whose Uuid must equal the mount folder's
            // name.
            Assert.Equal(uuid, (await listener.Attached.Task.WaitAsync(TimeSpan.FromSeconds(30))).Uuid);
            // Waits until the controller reports a finished sync before the export starts.
            await listener.SyncFinished.Task.WaitAsync(TimeSpan.FromSeconds(30));

            var result = await controller.Extract(uuid, Begin, End, 0);

            Assert.False(result.IsError, result.Message);
            var folder = Path.Combine(stick, "wp_registrator_data");
            var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(it => it);
            // Exactly two files, named yyyy-MM-dd.csv for the two dates of the period and kept in
            // yyyy-MM month folders, as the path below shows.
            Assert.Equal(new[] { $"{Begin:yyyy-MM-dd}.csv", $"{End:yyyy-MM-dd}.csv" }, files);
            var firstDay = new DataCsvImporter(Begin.Date).Read(Path.Combine(folder, Begin.ToString("yyyy-MM"), $"{Begin:yyyy-MM-dd}.csv"));
            // The first day holds only 2.5, because 1.5 was recorded an hour before Begin.
            Assert.Equal(new[] { 2.5 }, firstDay.Data.Data.Select(it => it.Value));
            // After the export the controller holds no active stick and lists none.
            Assert.Null(controller.ActiveUsbMassStorageDeviceData);
            Assert.Empty(controller.GetUsbMassStorageDevicesData());
        }

        [Fact]
        public async Task Without_a_stick_the_export_reports_the_missing_flash_drive()
        {
            var controller = Controller();

            // No device was attached, so both calls must fail in the same way.
            var sync = await controller.ManualFullAsync();
            var extract = await controller.Extract(null, 0, true);

            // The sync result's code is a DALError, so the sync error code is cast before
            // comparing. Extract's code is compared as it is.
            Assert.Equal((true, (DALError)SyncErrorCode.USB_DEFINE_ERROR, SyncErrorCode.USB_DEFINE_ERROR_MSG), (sync.IsError, sync.ErrorCode, sync.Message));
            Assert.Equal((true, SyncErrorCode.USB_DEFINE_ERROR, SyncErrorCode.USB_DEFINE_ERROR_MSG), (extract.IsError, extract.ErrorCode, extract.Message));
            // The sync listener (the app's USB facade) gets the same error to show.
            Assert.Same(sync, await listener.SyncFinished.Task);
            // The overload that takes a period fails the same way without a stick.
            Assert.True((await controller.Extract(null, Begin, End, 0)).IsError);
        }

        /// <summary>
        /// Used in Dispose: RegisterReceiver returns null without registering anything, and the
        /// base context is null.
        /// </summary>
        private sealed class NoReceiverContext : Android.Content.ContextWrapper
        {
            public NoReceiverContext() : base(null) { }
            public override Android.Content.Intent RegisterReceiver(Android.Content.BroadcastReceiver receiver, Android.Content.IntentFilter filter) => null;
        }

        /// <summary>
        /// Implements both listener interfaces. It records the first attached device and the first
        /// finished sync; TrySetResult ignores any later call, and every other event does nothing.
        /// </summary>
        private sealed class Listener : IUsbDevicesListener, IUsbDeviceDataSyncListener
        {
            /// <summary>
            /// RunContinuationsAsynchronously makes awaiting test code continue off the thread that
            /// raised the callback, not inside it.
            /// </summary>
            public readonly TaskCompletionSource<IUsbMassStorageDeviceData> Attached = new TaskCompletionSource<IUsbMassStorageDeviceData>(TaskCreationOptions.RunContinuationsAsynchronously);
            public readonly TaskCompletionSource<DALResult> SyncFinished = new TaskCompletionSource<DALResult>(TaskCreationOptions.RunContinuationsAsynchronously);

            public void OnDeviceAttached(IUsbMassStorageDeviceData usbMassStorageDevice, bool isActive) => Attached.TrySetResult(usbMassStorageDevice);
            public void OnSyncFinished(DALResult result) => SyncFinished.TrySetResult(result);
            public void OnDeviceAttaching() { }
            public void OnDeviceDetached(IUsbMassStorageDeviceData usbMassStorageDevice, bool isActive, bool safe) { }
            public void OnDeviceChanged(IUsbMassStorageDeviceData usbMassStorageDevice, IUsbMassStorageDeviceData secondUsbMassStorageDevice = null) { }
            public void OnInited(IUsbMassStorageDeviceData usbMassStorageDevice) { }
            public void OnDeviceAttachError(Error error) { }
            public void OnInitError(Error error) { }
            public void OnDeviceDeattachError(Error error) { }
            public void OnSyncStart() { }
            public void OnResultByTimer(DALResult result) { }
            public void OnStartByTimer() { }
        }
    }
}
