/*
 * Extends the base USB flash controller so that attaching, switching or initialising a
 * mass-storage device records it as the active device in a small usb database and starts a data
 * sync. Almost every other operation forwards to a single sync manager that the constructor builds
 * and points at an output folder: manual and timer syncs, file import, config I/O and settings
 * I/O. Extract runs a full sync, then polls until the exported files appear, and only then ejects
 * the drive. It skips the sync when a successful one finished within the extract interval.
 * endSyncDateTime is the shared state that links each sync result to that decision.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Registrator.Export.Manager;
using UsbFlash.Android.Data;
using UsbFlash.Android;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using Jalmenex.Base;
using Android.Content;
using Registrator.DAL.Sync;
using Registrator.DAL.Models;
using Registrator.Export.Extensions;
using Xamarin.Essentials;
using System.Threading;
using Registrator.DAL.Importer;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using Registrator.DAL;

namespace Registrator.Export
{
    /// <summary>
    /// Also acts as the sync listener, so timer results pass through OnResultByTimer, which updates
    /// the last-sync time before forwarding them.
    /// </summary>
    public class UsbDeviceController : UsbFlash.Android.UsbDeviceController, IUsbDeviceController, UsbFlash.Android.IUsbDeviceController, ISdDataSyncListener
    {
        /// <summary>
        /// Stores the active device record in usb.db so InternalInit can restore it on the next
        /// start.
        /// </summary>
        private readonly IUsbDbManager usbDbManager;
        private readonly IUsbDeviceDataSyncManager usbDeviceDataSyncManager;
        private readonly IUsbDeviceDataSyncListener syncListener;
        private readonly ISettingsSyncManager settingSyncManager;
        /// <summary>
        /// Stays at DateTime.MinValue until a sync counts as successful, so the first Extract
        /// always syncs.
        /// </summary>
        private DateTime endSyncDateTime;

        /// <summary>
        /// These durations are read from the concrete sync manager type that the constructor
        /// creates.
        /// </summary>
        public double DbDataDuration => (usbDeviceDataSyncManager as UsbDeviceDataSyncManager).DbDataDuration;
        public double ExportDataDuration => (usbDeviceDataSyncManager as UsbDeviceDataSyncManager).ExportDataDuration;
        public double FileCopyDuration => (usbDeviceDataSyncManager as UsbDeviceDataSyncManager).FileCopyDuration;

        /// <summary>
        /// Waits 3000 ms after a sync and does not force one, so the sync only runs when the last
        /// successful one is at least syncByExtractInterval minutes old.
        /// </summary>
        public async Task<Result<bool>> Extract(string uuid) => await Extract(uuid, 3000, false);

        /// <summary>
        /// Minutes that must pass since the last successful sync before Extract syncs again; the
        /// default is 15.
        /// </summary>
        private int syncByExtractInterval = 15;

        public UsbDeviceController(
            IUsbDevicesListener usbDevicesListener,
            IUsbDeviceDataSyncListener syncListener,
            IRegistratorInfo registratorInfo,
            IConfDbManager confDbManager,
            IDataDbManager dataDbManager,
            IDataConfDbManager dataConfDbManager,
            IEventDataDbManager eventDataDbManager,
            string outPath = null,
            ISdDataSyncConf dataConf = null)
            : base(usbDevicesListener)
        {
            this.syncListener = syncListener;
            // A blank or whitespace outPath falls back to the default output folder name.
            string p = String.IsNullOrWhiteSpace(outPath) ? "wp_registrator_data" : outPath;
            this.usbDeviceDataSyncManager = new UsbDeviceDataSyncManager(
                syncListener,
                registratorInfo,
                confDbManager.ChannelDbManager,
                dataDbManager,
                dataConfDbManager, 
                eventDataDbManager,
                p,
                dataConf
                );
            // If the manager's configuration has no path, a "data" folder under the personal
            // folder is created. The configuration is then replaced with one that keeps the other
            // settings and defaults the file type to excel_csv.
            var path = this.usbDeviceDataSyncManager.Conf?.Path;
            if (String.IsNullOrEmpty(path))
            {
                path = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    "data");
                Directory.CreateDirectory(path);
                var conf = this.usbDeviceDataSyncManager.Conf;
                this.usbDeviceDataSyncManager.ChangeConf(new SdDataSyncConf(path,
                    conf?.FileType ?? FileType.excel_csv, 
                    conf?.CsvExportConf, 
                    conf?.ExcelExportConf,
                    conf?.ZipExportConf?.Password));
            }
            // The usb database lives inside the sync output path chosen above, so changing that
            // path moves the stored device record.
            this.usbDbManager = new UsbDbManager(Path.Combine(path, "usb.db"), true, true);
            this.settingSyncManager = new SettingsSyncManager(confDbManager);
        }

        /// <summary>
        /// Closes the usb database when the controller is finalized.
        /// </summary>
        ~UsbDeviceController()
        {
            usbDbManager.Close();
        }

        #region New Version
        /// <summary>
        /// Set on attach, change and init, and cleared on detach. Both Extract overloads fall back
        /// to its Uuid when they get no uuid.
        /// </summary>
        public IUsbData ActiveUsbData { get; private set; }
        #endregion

        public ISdDataSyncConf Conf => usbDeviceDataSyncManager.Conf;

        #region Manual sync
        public bool IsSyncRunning => usbDeviceDataSyncManager.IsRunning;

        public Int32 LastSyncFilesSize => usbDeviceDataSyncManager.LastSyncFilesSize;

        /// <summary>
        /// Runs a full sync with the manager's current configuration.
        /// </summary>
        public async Task<DALResult> ManualFullAsync(Int32 delay = 0, Int32 ticks = 0)
            => await ManualFullAsync(usbDeviceDataSyncManager.Conf, delay, ticks);

        /// <summary>
        /// Only the concrete manager supports FullAsync. For any other implementation this returns
        /// a sync error, and the listener is not notified. On success the listener gets
        /// OnSyncStart, then the last-sync time is updated, then OnSyncFinished is called.
        /// </summary>
        public async Task<DALResult> ManualFullAsync(ISdDataSyncConf conf, Int32 delay = 0, Int32 ticks = 0)
        {
            if (usbDeviceDataSyncManager is UsbDeviceDataSyncManager manager)
            {
                syncListener?.OnSyncStart();
                var res = await manager.FullAsync(conf, delay, ticks);
                SetEndSyncDateTime(res);
                syncListener?.OnSyncFinished(res);
                return res;
            }
            else
            {
                return new DALResult(DALError.SyncDataError, "Ошибка инициализации синхронизации данных");
            }
        }

        /// <summary>
        /// Same pattern as ManualFullAsync, but the sync covers only the given date range.
        /// </summary>
        public async Task<DALResult> FullSync(ISdDataSyncConf conf, DateTime beginDateTime, DateTime endDateTime)
        {
            if (usbDeviceDataSyncManager is UsbDeviceDataSyncManager manager)
            {
                syncListener?.OnSyncStart();
                var res = await manager.FullAsync(conf, beginDateTime, endDateTime);
                SetEndSyncDateTime(res);
                syncListener?.OnSyncFinished(res);
                return res;
            }
            else
            {
                return new DALResult(DALError.SyncDataError, "Ошибка инициализации синхронизации данных");
            }
        }

        public DALResult RemoveInnerFiles()
        {
            return usbDeviceDataSyncManager.RemoveInnerFiles();
        }

        public Boolean ChangeConf(ISdDataSyncConf conf)
        {
            return usbDeviceDataSyncManager.ChangeConf(conf);
        }

        public Boolean ChangeFileType(FileType fileType)
        {
            return usbDeviceDataSyncManager.ChangeFileType(fileType);
        }
        #endregion

        #region  Timer sync
        public Boolean IsSyncActive => usbDeviceDataSyncManager.IsSyncActive;

        public Boolean IsTimerRunning => usbDeviceDataSyncManager.IsTimerRunning;

        public void StartSync()
        {
            usbDeviceDataSyncManager.StartSync();
        }

        public void StartTimer()
        {
            usbDeviceDataSyncManager.StartTimer();
        }

        public void StartTimer(TimeSpan timeSpan)
        {
            usbDeviceDataSyncManager.StartTimer(timeSpan);
        }

        public void SetTimerInterval(TimeSpan timeSpan)
        {
            usbDeviceDataSyncManager.SetTimerInterval(timeSpan);
        }

        public void StopTimer()
        {
            usbDeviceDataSyncManager.StopTimer();
        }

        public void StopSync()
        {
            usbDeviceDataSyncManager.StopSync();
        }

        /// <summary>
        /// Truncates to whole minutes: 90 seconds becomes 1. Anything under a minute becomes 0,
        /// which makes every Extract sync.
        /// </summary>
        public void SetExtractInterval(TimeSpan timeSpan)
        {
            syncByExtractInterval = (Int32)timeSpan.TotalMinutes;
        }
        #endregion

        public IChannelGroups ChannelGroups => usbDeviceDataSyncManager.ChannelGroups;

        public void StartGroupChannel(IChannelGroups groups)
        {
            usbDeviceDataSyncManager.StartGroupChannel(groups);
        }

        public void StopGroupChannel()
        {
            usbDeviceDataSyncManager.StopGroupChannel();
        }

        #region loadData
        /// <summary>
        /// Lists the days available on the drive as reported by the sync manager.
        /// </summary>
        public Result<IEnumerable<IDayInfo>, DALError> GetDataFromUsb()
        {
            return usbDeviceDataSyncManager.Get();
        }

        /// <summary>
        /// Each overload forwards to the manager, but the argument order changes: importDataConf
        /// moves before the channel selection and the token.
        /// </summary>
        public async Task<Result<IImportDataEx, DALError>> GetDataFromFile(IProgress<Int32> progress, IDayInfo dayInfo, CancellationToken token, ImportDataConf importDataConf = null)
        {
            return await usbDeviceDataSyncManager.GetAsyncDataFromFile(progress, dayInfo, importDataConf, token);
        }

        public async Task<Result<IImportDataEx, DALError>> GetDataFromFile(IProgress<Int32> progress, DateTime date, CancellationToken token, ImportDataConf importDataConf = null)
        {
            return await usbDeviceDataSyncManager.GetAsyncDataFromFile(progress, date, importDataConf, token);
        }

        public async Task<Result<IImportDataEx, DALError>> GetDataFromFile(IProgress<Int32> progress, IDayInfo dayInfo, Int32 channelNumber, CancellationToken token, ImportDataConf importDataConf = null)
        {
            return await usbDeviceDataSyncManager.GetAsyncDataFromFile(progress, dayInfo, importDataConf, channelNumber, token);
        }

        public async Task<Result<IImportDataEx, DALError>> GetDataFromFile(IProgress<Int32> progress, DateTime date, Int32 channelNumber, CancellationToken token, ImportDataConf importDataConf = null)
        {
            return await usbDeviceDataSyncManager.GetAsyncDataFromFile(progress, date, importDataConf, channelNumber, token);
        }

        public async Task<Result<IImportDataEx, DALError>> GetDataFromFile(IProgress<Int32> progress, IDayInfo dayInfo, Int32[] channelNumbers, CancellationToken token, ImportDataConf importDataConf = null)
        {
            return await usbDeviceDataSyncManager.GetAsyncDataFromFile(progress, dayInfo, importDataConf, channelNumbers, token);
        }

        public async Task<Result<IImportDataEx, DALError>> GetDataFromFile(IProgress<Int32> progress, DateTime date, Int32[] channelNumbers, CancellationToken token, ImportDataConf importDataConf = null)
        {
            return await usbDeviceDataSyncManager.GetAsyncDataFromFile(progress, date, importDataConf, channelNumbers, token);
        }
        #endregion

        /// <summary>
        /// Example: the last successful sync was 10 minutes ago and the interval is 15, so with
        /// forceSync false no sync runs and the drive is ejected at once. When a sync does run and
        /// fails, the error goes to OnDeviceDeattachError and the drive is not ejected. On success,
        /// the method waits afterDelay ms and polls for today's exported files before ejecting.
        /// </summary>
        public async Task<Result<Boolean>> Extract(String uuid, Int32 afterDelay, Boolean forceSync)
        {
            if (forceSync || (DateTime.Now - endSyncDateTime).TotalMinutes >= syncByExtractInterval)
            {
                var res = await ManualFullAsync();
                if (res.IsError)
                {
                    usbDevicesListener?.OnDeviceDeattachError(new Error((int)res.ErrorCode, res.Message));
                    return DALResult.ConvertErrorResult<Boolean>(res);
                }
                if (afterDelay > 0)
                {
                    await Task.Delay(afterDelay);
                }
                await CheckFiles(Conf.FileType, DateTime.Today);
            }
            // Ejects the given uuid, or the active device when uuid is null or empty.
            return base.Extract(String.IsNullOrEmpty(uuid) ? ActiveUsbData?.Uuid : uuid);
        }

        /// <summary>
        /// Always syncs, whatever the extract interval. Output goes to a separate "data_by_period"
        /// folder with a configuration built from the current one, defaulting the file type to csv.
        /// It then polls for files dated endDateTime before ejecting.
        /// </summary>
        public async Task<Result<Boolean>> Extract(String uuid, DateTime beginDateTime, DateTime endDateTime, Int32 afterDelay)
        {
            var path = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    "data_by_period");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            var conf = new SdDataSyncConf(
                    path,
                    Conf?.FileType ?? FileType.csv, 
                    Conf?.CsvExportConf, 
                    Conf?.ExcelExportConf,
                    Conf?.ZipExportConf?.Password);
            // FullSync updates endSyncDateTime on success, so a period export also resets the
            // interval that Extract(uuid) checks.
            var res = await FullSync(conf, beginDateTime, endDateTime);
            if (res.IsError)
            {
                usbDevicesListener?.OnDeviceDeattachError(new Error((int)res.ErrorCode, res.Message));
                return DALResult.ConvertErrorResult<Boolean>(res);
            }
            if (afterDelay > 0)
            {
                await Task.Delay(afterDelay);
            }
            await CheckFiles(conf.FileType, endDateTime);
            return base.Extract(String.IsNullOrEmpty(uuid) ? ActiveUsbData?.Uuid : uuid);
        }

        public async Task<DALResult> SaveConfig(Byte[] bytes, String fileName)
        {
            return await usbDeviceDataSyncManager.SaveConfig(bytes, fileName);
        }

        public async Task<DALResult> SaveConfig(Stream stream, String fileName)
        {
            return await usbDeviceDataSyncManager.SaveConfig(stream, fileName);
        }

        public async Task<Result<Byte[], DALError>> LoadConfig(String fileName)
        {
            return await usbDeviceDataSyncManager.LoadConfig(fileName);
        }

        /// <summary>
        /// Runs on the thread pool and needs an attached flash drive. The path is resolved relative
        /// to the sync manager's Path, and without a drive a PathDefineError result is returned.
        /// </summary>
        public async Task<Result<ISettingsData, DALError>> LoadSettings(String path, string password)
        {
            return await Task.Run(() =>
            {
                if (usbDeviceDataSyncManager.UsbMSDeviceData != null)
                {
                    return settingSyncManager.Read(Path.Combine(usbDeviceDataSyncManager.Path, path), password);
                }
                else
                {
                    return new Result<ISettingsData, DALError>(DALError.PathDefineError, "Отсутствует флеш-накопитель");
                }
            });
        }

        /// <summary>
        /// Same rules as LoadSettings: a drive must be attached, and the path is relative to the
        /// sync manager's Path.
        /// </summary>
        public async Task<DALResult> SaveSettings(ISettingsData data, String path, String password)
        {
            return await Task.Run(() =>
            {
                if (usbDeviceDataSyncManager.UsbMSDeviceData != null)
                {
                    return settingSyncManager.Write(data, Path.Combine(usbDeviceDataSyncManager.Path, path), password);
                }
                else
                {
                    return new DALResult(DALError.PathDefineError, "Отсутствует флеш-накопитель");
                }
            });
        }

        /// <summary>
        /// Writes user templates with the same drive check and path resolution as the other
        /// settings methods.
        /// </summary>
        public async Task<DALResult> SaveSettings(IEnumerable<IUserTemplateData> userTemplateData, String path, String password)
        {
            return await Task.Run(() =>
            {
                if (usbDeviceDataSyncManager.UsbMSDeviceData != null)
                {
                    return settingSyncManager.Write(userTemplateData, Path.Combine(usbDeviceDataSyncManager.Path, path), password);
                }
                else
                {
                    return new DALResult(DALError.PathDefineError, "Отсутствует флеш-накопитель");
                }
            });
        }

        public async Task<DALResult> WaitSync()
        {
            return await usbDeviceDataSyncManager.WaitSync();
        }

        public DALResult SetPath(String outPath)
        {
            return usbDeviceDataSyncManager.SetPath(outPath);
        }

        /// <summary>
        /// Updating the last-sync time here makes timer syncs count toward the extract interval
        /// too.
        /// </summary>
        public void OnResultByTimer(DALResult result)
        {
            SetEndSyncDateTime(result);
            syncListener?.OnResultByTimer(result);
        }

        public void OnStartByTimer()
        {
            syncListener?.OnStartByTimer();
        }

        /// <summary>
        /// Does nothing when the sync manager is not the concrete type.
        /// </summary>
        public async Task AsyncByTimer(Int32 delay = 0, Int32 ticks = 0)
        {
            if (!(usbDeviceDataSyncManager is UsbDeviceDataSyncManager manager))
            {
                return;
            }
            await manager.FullAsyncByTimer(delay, ticks);
        }

        /// <summary>
        /// The sync is posted to the main thread without awaiting it, so this callback returns
        /// before the sync finishes. The 2000 ms delay is passed to the manager's Async.
        /// </summary>
        protected override void OnAttachActiveDevice(IUsbMassStorageDeviceData device)
        {
            ActiveUsbData = device.Data();
            usbDbManager.Create(ActiveUsbData);
            usbDeviceDataSyncManager.UsbMSDeviceData = device;
            MainThread.BeginInvokeOnMainThread(async () => await InnerSync(2000)); //using Xamarin.Essentials
        }

        /// <summary>
        /// Clears the manager's device and the active data, and deletes the device's stored record.
        /// </summary>
        protected override void OnDetachDevice(IUsbMassStorageDeviceData device)
        {
                usbDeviceDataSyncManager.UsbMSDeviceData = null;
                usbDbManager.Remove(device.Uuid);
                ActiveUsbData = null;
        }

        /// <summary>
        /// A change to the device that is already active is ignored. Otherwise the old record is
        /// replaced with the new one. With no active device, every stored record is removed first,
        /// so only the new record remains.
        /// </summary>
        protected override async void OnChangeActiveUsbMassStorageDevice(IUsbMassStorageDeviceData usbMassStorageDevice, IUsbMassStorageDeviceData secondUsbMassStorageDevice = null)
        {
            if (ActiveUsbData != null && usbMassStorageDevice.Uuid == ActiveUsbData.Uuid)
            {
                return;
            }
            try
            {
                // Automatic flushing stays off while the old record is removed; Flush is then
                // called once, and the finally block turns flushing back on even if a step throws.
                usbDbManager.IsFlush = false;
                if (ActiveUsbData == null)
                {
                    usbDbManager.RemoveAll();
                }
                else
                {
                    usbDbManager.Remove(ActiveUsbData.Uuid);
                }
                usbDbManager.Flush();
                usbDeviceDataSyncManager.UsbMSDeviceData = usbMassStorageDevice;
                ActiveUsbData = usbMassStorageDevice.Data();
                usbDbManager.Create(ActiveUsbData);
                // The base handler runs only after the sync manager and ActiveUsbData already
                // point at the new device, and the 2000 ms sync follows it.
                base.OnChangeActiveUsbMassStorageDevice(usbMassStorageDevice, secondUsbMassStorageDevice);
                await InnerSync(2000);
            }
            finally
            {
                usbDbManager.IsFlush = true;
            }
        }

        /// <summary>
        /// Reconciles the stored device record with the devices that are present. No devices clears
        /// the database. A database read error returns an error. If the base class already has an
        /// active device, it wins, and its record replaces any stored record with a different UUID.
        /// Otherwise the stored device is restored if it is still connected; if not, its record is
        /// removed and listeners get OnInited(null).
        /// </summary>
        protected override async Task<Result<Boolean>> InternalInit(Context contextWrapper)
        {
            var res = await base.InternalInit(contextWrapper);
            if (res.IsError)
            {
                return res;
            }
            if (!storageDevices.Any())
            {
                usbDbManager.RemoveAll();
                return new Result<bool>(true);
            }
            var dbres = usbDbManager.GetAll();
            if (dbres.IsError)
            {
                return new Result<bool>(dbres.ErrorCode, $"Есть usb-устройства, но произошла ошибка чтения базы данных по usb-устройствам: {dbres.Message}");
            }
            // Only the first stored record is used.
            var data = dbres.Data.FirstOrDefault();
            if (data == null)
            {
                if (base.ActiveUsbMassStorageDeviceData != null)
                {
                    ActiveUsbData = base.ActiveUsbMassStorageDeviceData.Data();
                    usbDbManager.Create(ActiveUsbData);
                    // InnerSyncByInit sets the manager's device itself, so the sync targets the
                    // base active device.
                    await InnerSyncByInit(base.ActiveUsbMassStorageDeviceData, 1500);
                }
                return new Result<bool>(true);
            }

            if (base.ActiveUsbMassStorageDeviceData != null)
            {
                ActiveUsbData = base.ActiveUsbMassStorageDeviceData.Data();
                if (data.Uuid != ActiveUsbData.Uuid)
                {
                    try
                    {
                        usbDbManager.IsFlush = false;
                        usbDbManager.Remove(data.Uuid);
                        usbDbManager.Create(ActiveUsbData);
                        usbDbManager.Flush();
                    }
                    finally
                    {
                        usbDbManager.IsFlush = true;
                    }
                }
                await InnerSyncByInit(base.ActiveUsbMassStorageDeviceData, 1500);
                return new Result<bool>(true);
            }

            // No base active device here, so the stored record is matched against the connected
            // drives by UUID.
            ActiveUsbData = data;
            var act = storageDevices.FirstOrDefault(it => it.Uuid == ActiveUsbData.Uuid);
            if (act == null)
            {
                usbDbManager.Remove(ActiveUsbData.Uuid);
                ActiveUsbData = null;
                base.ActiveUsbMassStorageDeviceData = null;
                usbDevicesListener?.OnInited(null);
            }
            else
            {
                base.ActiveUsbMassStorageDeviceData = act;
                await InnerSyncByInit(act, 1500);
            }
            return new Result<bool>(true);
        }

        /// <summary>
        /// Wraps a manager sync with OnSyncStart and OnSyncFinished and updates the last-sync time.
        /// </summary>
        private async Task<DALResult> InnerSync(Int32 delay = 0)
        {
            syncListener?.OnSyncStart();
            var res = await usbDeviceDataSyncManager.Async(delay);
            SetEndSyncDateTime(res);
            syncListener?.OnSyncFinished(res);
            return res;
        }

        /// <summary>
        /// Unlike InnerSync, this first points the manager at the given device and sends no
        /// OnSyncStart, only OnSyncFinished.
        /// </summary>
        private async Task<DALResult> InnerSyncByInit(IUsbMassStorageDeviceData dev, Int32 delay)
        {
            usbDeviceDataSyncManager.UsbMSDeviceData = dev;
            var res = await usbDeviceDataSyncManager.Async(delay);
            SetEndSyncDateTime(res);
            syncListener?.OnSyncFinished(res);
            return res;
        }

        /// <summary>
        /// A result counts as a sync only if it has no error, its Data is above 0, and its code is
        /// not SyncIsRunning. A result with Data 0 leaves the time unchanged, so the next Extract
        /// syncs again.
        /// </summary>
        private void SetEndSyncDateTime(DALResult result)
        {
            if (!result.IsError && result.Data > 0 && result.ErrorCode != DALError.SyncIsRunning)
            {
                endSyncDateTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Polls once per second, up to 60 times, and stops early after 5 check errors. csv, excel
        /// and zip_csv need at least 1 matching file; any other type, such as excel_csv, needs at
        /// least 2. An error round waits twice (2 s), so 5 straight errors end the poll after about
        /// 10 s. It returns nothing, and Extract ejects either way.
        /// </summary>
        private async Task CheckFiles(FileType fileType, DateTime dateTime)
        {
            Int32 index = 0;
            Int32 errorIndex = 0;
            while (index < 60 && errorIndex < 5)
            {
                var checkResult = usbDeviceDataSyncManager.CheckFiles(fileType, dateTime, 1);
                if (checkResult.IsError)
                {
                    await Task.Delay(1000);
                    errorIndex++;
                }
                if ((fileType == FileType.csv || fileType == FileType.excel || fileType == FileType.zip_csv))
                {
                    if (checkResult.Data >= 1)
                    {
                        break;
                    }
                }
                else
                {
                    if (checkResult.Data >= 2)
                    {
                        break;
                    }
                }
                await Task.Delay(1000);
                index++;
            }
        }
    }
}
