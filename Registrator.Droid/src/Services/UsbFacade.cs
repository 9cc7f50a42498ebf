/*
 * Puts the app's IUsbFacade in front of an Export UsbDeviceController and implements the
 * controller's listener interfaces for device and sync callbacks. Init must supply the controller
 * first: most members forward straight to it, and GetConnectedUsb throws if it is missing. Attach,
 * detach and change callbacks become UsbChangedEventArgs holding the affected device and the
 * currently connected device, and sync results become Result<bool, SyncError> events. The import
 * methods read CSV data through the controller and reshape it into per-channel data and
 * configuration lists or event models.
 */
using Android.App;
using Jalmenex.Base;
using Registrator.Core;
using Registrator.Core.EventLog;
using Registrator.Core.Usb;
using Registrator.DAL;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Importer;
using Registrator.DAL.Sync;
using Registrator.Export;
using Registrator.Export.Manager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using Registrator.DAL.Models;
using UsbFlash.Android;
using UsbFlash.Android.Data;
using ChannelData = Registrator.Core.ChannelData;

namespace Registrator.Droid.Services
{
    public class UsbFacade : IUsbFacade, IUsbDevicesListener, IUsbDeviceDataSyncListener, ISdDataSyncListener
    {
        /// <summary>
        /// Passed as the password argument of the event import configuration.
        /// </summary>
        private const string DEFAULT_PASSWORD = "";

        /// <summary>
        /// Set only by Init and null before it.
        /// </summary>
        private Registrator.Export.UsbDeviceController _usbDevController;

        public event EventHandler<UsbChangedEventArgs> Attached;
        public event EventHandler<UsbChangedEventArgs> Detached;
        public event EventHandler<UsbChangedEventArgs> Changed;
        public event EventHandler<AttachUsbError> AttachError;
        public event EventHandler<Result<bool, SyncError>> OnSyncResult;
        public event EventHandler<Result<bool, SyncError>> OnSyncResultByTimer;

        public bool IsSyncActive => _usbDevController.IsSyncActive;

        /// <summary>
        /// True while the controller reports an active mass storage device.
        /// </summary>
        public bool IsUsbAvailable => _usbDevController.ActiveUsbMassStorageDeviceData != null;

        /// <summary>
        /// Null when no device is active.
        /// </summary>
        public string UsbPath => _usbDevController.ActiveUsbMassStorageDeviceData?.Path;

        public void StartSync() => _usbDevController.StartSync();

        public void StopSync() => _usbDevController.StopSync();

        /// <summary>
        /// The channel groups of the group manager are handed to the controller, which exports each
        /// group's channels with the data.
        /// </summary>
        public void StartGroupChannel() => _usbDevController.StartGroupChannel(new ChannelGroups(
            Mvx.IoCProvider.Resolve<IGroupManager>().GetAll().Select(x => new ChannelGroup(x.Id, x.Name, x.ChannelNumbers.ToArray())).ToArray()));

        public void StopGroupChannel() => _usbDevController.StopGroupChannel();

        /// <summary>
        /// Groups were added, edited or deleted: the controller gets them again if it exports them.
        /// </summary>
        public void ChangeGroupChannel()
        {
            if (_usbDevController.ChannelGroups != null)
                StartGroupChannel();
        }

        /// <summary>
        /// Total channel count over all groups. For example, groups holding 3 and 2 channels give
        /// 5. Gives 0 while no groups are exported.
        /// </summary>
        public int GetGroupChannelCount() => _usbDevController.ChannelGroups?.Groups.Sum(x => x.ChannelNumbers.Length) ?? 0;

        public Result<IEnumerable<IDayInfo>, DALError> DataFromUsb() => _usbDevController.GetDataFromUsb();

        public Task<DALResult> WaitSync() => _usbDevController.WaitSync();

        public Task<DALResult> ForceSync() => _usbDevController.ManualFullAsync(0, 0);

        public DALResult RemoveInternalData() => _usbDevController.RemoveInnerFiles();

        public void StopTimer() => _usbDevController.StopTimer();

        public void StartTimer() => _usbDevController.StartTimer();


        /// <summary>
        /// Must run before any other member. GetConnectedUsb checks this explicitly, but the
        /// forwarding members simply dereference the field.
        /// </summary>
        public void Init(Registrator.Export.UsbDeviceController usbDevController)
        {
            _usbDevController = usbDevController;
        }

        /// <summary>
        /// Re-initializes the controller. On success, if a device is connected, it raises Attached
        /// with null as the first device and the connected device as the second.
        /// </summary>
        public async Task<Result<bool>> ReInit()
        {
            var res = await _usbDevController.ReInit() as Result<bool>;
            if (res.IsError)
                return res;

            // GetConnectedUsb yields an error result when nothing is connected, so the null check
            // below decides whether Attached is raised.
            var usb = GetConnectedUsb().Data;

            if (usb != null)
                Attached?.Invoke(this, new UsbChangedEventArgs(null, usb, true));
            return res;
        }

        [Obsolete("Will be changed")]
        public async Task<Result<List<ChannelData>, DAL.DALError>> ImportDataFromFile(IProgress<int> progress, DateTime date, int precision, int channelNumber, CancellationToken token)
        {
            List<ChannelData> list = new List<ChannelData>();
            Result<IImportDataEx, DALError> res
                = await _usbDevController.GetDataFromFile(progress,
                                                          date,
                                                          token,
                                                          new ImportDataConf(FileType.csv));

            // The controller's error code and message are passed through unchanged.
            if (res.IsError)
                return new Result<List<ChannelData>, DAL.DALError>(res.ErrorCode, res.Message);

            foreach (var v in res.Data.Data)
            {
                if (v.ChannelId == channelNumber)
                    list.Add(new ChannelData(v));
            }

            return new Result<List<ChannelData>, DAL.DALError>(list);
        }

        /// <summary>
        /// Imports every channel for the date, grouped per channel by ToHistoryData.
        /// </summary>
        public async Task<Result<Dictionary<byte, HistoryData>, DAL.DALError>> ImportDataFromFile(IProgress<int> progress, DateTime date, CancellationToken token)
            => ToHistoryData(await _usbDevController.GetDataFromFile(progress,
                                                          date,
                                                          token,
                                                          new ImportDataConf(FileType.csv)));

        /// <summary>
        /// Only the listed channel numbers are passed to the controller. The grouping is the same
        /// as in the other overload.
        /// </summary>
        public async Task<Result<Dictionary<byte, HistoryData>, DAL.DALError>> ImportDataFromFile(IProgress<int> progress, DateTime date, int precision, int[] channelNumbers, CancellationToken token)
            => ToHistoryData(await _usbDevController.GetDataFromFile(progress,
                                                          date,
                                                          channelNumbers,
                                                          token,
                                                          new ImportDataConf(FileType.csv)));

        /// <summary>
        /// Builds one HistoryData per channel id from the data rows. For example, rows for channels
        /// 1, 1 and 2 give key 1 with two ChannelData items and key 2 with one. Configuration rows
        /// are then attached to each channel.
        /// </summary>
        private static Result<Dictionary<byte, HistoryData>, DAL.DALError> ToHistoryData(Result<IImportDataEx, DALError> res)
        {
            Dictionary<byte, HistoryData> dict = new Dictionary<byte, HistoryData>();

            if (res.IsError)
                return new Result<Dictionary<byte, HistoryData>, DAL.DALError>(res.ErrorCode, res.Message);

            foreach (var g in res.Data.Data.GroupBy(x => x.ChannelId))
            {
                List<ChannelData> d = new List<ChannelData>();
                foreach (var v in g)
                {
                    d.Add(new ChannelData(v));
                }
                // GroupBy yields each key once, so Add never meets a duplicate key here.
                dict.Add(g.Key, new HistoryData { Data = d });
            }

            // This runs after the data loop because it reads dict. A channel with configuration
            // rows but no data rows gets an entry with an empty data list.
            foreach (var g in res.Data.DataConf.GroupBy(x => x.ChannelId))
            {
                List<ConfigData> d = new List<ConfigData>();
                foreach (var v in g)
                {
                    d.Add(new ConfigData(v));
                }
                if (!dict.TryGetValue(g.Key, out var h))
                    dict.Add(g.Key, h = new HistoryData { Data = new List<ChannelData>() });
                // Each channel's configuration is assigned once, since its group appears once.
                h.Config = d;
            }

            return new Result<Dictionary<byte, HistoryData>, DAL.DALError>(dict);
        }

        /// <summary>
        /// Uses the same CSV import with ImportType.@event. Records are mapped in file order.
        /// </summary>
        public async Task<Result<IList<EventModel>, DAL.DALError>> ImportEventsDataFromFile(IProgress<int> progress, DateTime date, CancellationToken token)
        {
            Result<IImportDataEx, DALError> res
                = await _usbDevController.GetDataFromFile(progress,
                                                          date,
                                                          token,
                                                          new ImportDataConf(FileType.csv, DEFAULT_PASSWORD, ImportType.@event));

            if (res.IsError)
                return new Result<IList<EventModel>, DAL.DALError>(res.ErrorCode, res.Message);

            // Only the Events part of the import result is used; data and configuration rows are
            // ignored.
            IEnumerable<IEventData> events = res.Data.Events;

            var list = new List<EventModel>();

            foreach (var v in events)
            {
                // EventLogger.ToBlModel turns each raw event record into the business model.
                list.Add(EventLogger.ToBlModel(v));
            }

            return new Result<IList<EventModel>, DAL.DALError>(list);
        }

        /// <summary>
        /// Returns error code 1 when no device is active. Otherwise it recalculates the drive
        /// space; on success the fresh capacity and free space are used, and on failure it falls
        /// back to the values stored on the device data.
        /// </summary>
        public Result<UsbDevice> GetConnectedUsb()
        {
            if (_usbDevController == null)
                throw new Exception("Use Init(...) before!");

            var connectedDev = this._usbDevController.ActiveUsbMassStorageDeviceData;

            if (connectedDev == null)
                return new Result<UsbDevice>(1, "Not connected");

            var usbSpace = _usbDevController.ReUsbMassStorageDeviceSpaceCalc();

            if (!usbSpace.IsError)
                return new Result<UsbDevice>(
                    ToDevice(connectedDev,
                    usbSpace.Data.Capacity,
                    usbSpace.Data.FreeSpace));

            return new Result<UsbDevice>(ToDevice(connectedDev));
        }

        public Task<Result<bool>> SaveRemove(UsbDevice usb, bool forceSync)
        {
            return SaveRemove(usb.Uuid, forceSync);
        }

        public Task<Result<bool>> SaveRemove(string uuid, bool forceSync)
        {
            // Task.Run moves the Extract call onto a thread-pool thread, with 5000 and forceSync
            // passed through.
            return Task.Run(() => _usbDevController.Extract(uuid, 5000, forceSync));
        }

        public Task<Result<bool>> SaveRemove(string uuid, DateTime beginTime, DateTime endTime)
        {
            // Same as above, but the begin and end times are passed to Extract instead of
            // forceSync.
            return Task.Run(() => _usbDevController.Extract(uuid, beginTime, endTime, 5000));
        }

        public async Task<DALResult> SetExportPath(string path)
            => _usbDevController.SetPath(path);

        // Реакция на подключение USB-устройства
        public void OnDeviceAttaching()
        {
        }

        public void OnDeviceAttached(IUsbMassStorageDeviceData usbMassStorageDevice, bool isActive)
        {
            // Callbacks for inactive devices are dropped, so listeners hear only about the active
            // device.
            if (!isActive)
                return;
            // The second argument queries the controller again, so it reflects the state after the
            // attach and includes the recalculated space.
            Attached?.Invoke(this, new UsbChangedEventArgs(ToDevice(usbMassStorageDevice), GetConnectedUsb().Data, true));
        }

        public void OnDeviceDetached(IUsbMassStorageDeviceData usbMassStorageDevice, bool isActive, bool safe)
        {
            if (!isActive)
                return;
            // The safe flag from the callback is forwarded as the event's last argument.
            Detached?.Invoke(this, new UsbChangedEventArgs(ToDevice(usbMassStorageDevice), GetConnectedUsb().Data, safe));
        }

        public void OnDeviceChanged(IUsbMassStorageDeviceData usbMassStorageDevice, IUsbMassStorageDeviceData secondUsbMassStorageDevice = null)
        {
            // Unlike attach and detach, this raises Changed with no isActive filter.
            Changed?.Invoke(this, new UsbChangedEventArgs(ToDevice(usbMassStorageDevice), GetConnectedUsb().Data, true));
        }

        public void OnInited(IUsbMassStorageDeviceData usbMassStorageDevice)
        {
            // заглушка, используем событие OnDeviceAttached
        }

        public void OnDeviceAttachError(Jalmenex.Base.Error error)
        {
            // Every attach error code other than 102 maps to the generic Undefined.
            AttachUsbError err = AttachUsbError.Undefined;
            if (error.Code == 102)//возможно, повреждена файловая система
                err = AttachUsbError.FormatNotsupported;
            AttachError?.Invoke(this, err);
        }

        public void OnInitError(Jalmenex.Base.Error error)
        {
            // Every init error maps to Undefined, whatever its code.
            AttachError?.Invoke(this, AttachUsbError.Undefined);
        }

        public void OnDeviceDeattachError(Jalmenex.Base.Error error)
        {
        }

        /// <summary>
        /// Note the argument order: UsbDevice receives freeSpace before capacity, matching the
        /// other overload.
        /// </summary>
        private UsbDevice ToDevice(IUsbMassStorageDeviceData usbDev, long capacity, long freeSpace)
        {
            return new UsbDevice(usbDev.Uuid, usbDev.Path, freeSpace, capacity);
        }

        private UsbDevice ToDevice(IUsbMassStorageDeviceData usbDev)
        {
            // Uses the space figures stored on the device data, with no recalculation.
            return new UsbDevice(usbDev.Uuid, usbDev.Path, usbDev.FreeSpace, usbDev.Capacity);
        }

        public void OnResultByTimer(DALResult result)
        {
            // выполняется синхронизация данных по таймеру (каждые X минут). Result - результат этой операции
            OnSyncResultByTimer?.Invoke(this, new Result<bool, SyncError>(result.IsError, ConvertToSyncError(result.ErrorCode), result.Message, !result.IsError));
        }

        public void OnStartByTimer()
        {
            // срабатывание таймера, триггер на начало синхронизации
        }

        public void OnSyncStart()
        {
            // синхронизация начинается
        }

        public void OnSyncFinished(DALResult result)
        {
            // Built the same way as the timer result, but raised through OnSyncResult.
            OnSyncResult?.Invoke(this, new Result<bool, SyncError>(result.IsError, ConvertToSyncError(result.ErrorCode), result.Message, !result.IsError));
            //синхронизация закончена
        }

        private SyncError ConvertToSyncError(DALError error)
        {
            // A missing drive surfaces as NoSyncTarget. Any other code becomes InternalError.
            switch (error)
            {
                case DALError.PathDefineError:
                    return SyncError.NoSyncTarget;
                default:
                    return SyncError.InternalError;
            }
        }

        /// <summary>
        /// Minimal IChannelGroups holder that passes the group array built in StartGroupChannel to
        /// the controller.
        /// </summary>
        private class ChannelGroups : IChannelGroups
        {
            public ChannelGroups(IChannelGroup[] groups)
            {
                Groups = groups;
            }

            public IChannelGroup[] Groups { get; }
        }
    }
}
