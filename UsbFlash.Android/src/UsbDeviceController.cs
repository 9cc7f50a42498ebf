using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Hardware.Usb;
using Jalmenex.Base;
using UsbFlash.Android.Communication;
using UsbFlash.Android.Data;
using UsbFlash.Android.Manager;

namespace UsbFlash.Android
{
    /// <summary>
    /// Keeps the USB sticks attached to the panel and the one the app works with (the active one), and
    /// tells the listener about them. The system mounts a stick at /mnt/media_rw/&lt;uuid&gt;; a stick is
    /// known by that uuid and its space is read from that folder. Attach, detach and permission
    /// broadcasts come in through <see cref="UsbReceiver"/>.
    /// </summary>
    public class UsbDeviceController : IUsbDeviceController, IUsbMassStorageDeviceManager
    {
        #region Fields

        /// <summary>
        /// Where the system mounts USB sticks, one folder per stick named by its uuid.
        /// </summary>
        private const string MEDIA_PATH = "/mnt/media_rw";

        /// <summary>
        /// A stick is mounted a little after it is attached: its folder is looked for every 500 ms, up to
        /// 20 times (10 s).
        /// </summary>
        private const int MOUNT_WAIT_DELAY = 500;
        private const int MOUNT_WAIT_ATTEMPTS = 20;

        /// <summary>
        /// Interface subclass and protocol of a mass-storage device spoken to with SCSI commands over the
        /// bulk-only transport.
        /// </summary>
        private const int SCSI_TRANSPARENT_SUBCLASS = 0x06;
        private const int BULK_ONLY_PROTOCOL = 0x50;

        protected readonly IUsbDevicesListener usbDevicesListener;

        /// <summary>
        /// The sticks set up and in use; the active one is among them.
        /// </summary>
        protected readonly List<IUsbMassStorageDeviceData> storageDevices = new List<IUsbMassStorageDeviceData>();

        /// <summary>
        /// Sticks extracted but still plugged in, by device id, with their uuid: they stay out of use until
        /// they are unplugged.
        /// </summary>
        private readonly Dictionary<int, string> extractedDevices = new Dictionary<int, string>();

        private Context context;
        private UsbManager usbManager;
        private UsbReceiver usbReceiver;

        #endregion

        #region Properties

        public IUsbMassStorageDeviceData ActiveUsbMassStorageDeviceData { get; protected set; }

        #endregion

        #region Constructors

        public UsbDeviceController(IUsbDevicesListener usbDevicesListener)
        {
            this.usbDevicesListener = usbDevicesListener;
        }

        #endregion

        #region Methods

        #region Public methods

        public IEnumerable<IUsbMassStorageDeviceData> GetUsbMassStorageDevicesData() => storageDevices.ToList();

        public IEnumerable<IUsbMassStorageDevice> GetUsbMassStorageDevices() => storageDevices.Select(it => it.Device).ToList();

        /// <summary>
        /// Takes the USB manager of the context, listens for USB broadcasts on it and sets up the sticks
        /// plugged in now.
        /// </summary>
        public async Task<Result<bool>> Init(Context context)
        {
            SetContext(context);
            return await InternalInit(context);
        }

        public async Task<Result<bool>> SetContextWrapper(Context contextWrapper, bool isReInit)
        {
            SetContext(contextWrapper);
            return isReInit ? await ReInit() : new Result<bool>(true);
        }

        public Task<Result<bool>> ReInit() => InternalInit(context);

        public void SetActiveUsbMassStorageDevice(IUsbMassStorageDeviceData data) => SetActiveUsbMassStorageDevice(data?.Uuid);

        public void SetActiveUsbMassStorageDevice(string uuid)
        {
            var data = storageDevices.FirstOrDefault(it => it.Uuid == uuid);
            if (data != null && data != ActiveUsbMassStorageDeviceData)
                ChangeActive(data);
        }

        /// <summary>
        /// Takes the stick out of use so that it can be pulled out: it leaves the device list, stops being
        /// the active one, and the listener is told of a safe detach. It stays out of use until it is
        /// unplugged.
        /// </summary>
        public Result<bool> Extract(string uuid)
        {
            if (string.IsNullOrEmpty(uuid))
                return ExtractError(ErrorCode.USB_EXTRACT_UUID_ERROR_MSG);

            var data = storageDevices.FirstOrDefault(it => it.Uuid == uuid);
            if (data == null)
                return ExtractError(ErrorCode.USB_EXTRACT_ERROR_MSG);

            if (data.Device != null)
                extractedDevices[data.Device.UsbDevice.DeviceId] = uuid;
            RemoveDevice(data, safe: true);
            return new Result<bool>(true);
        }

        /// <summary>
        /// Reads the space of the active stick again.
        /// </summary>
        public Result<IUsbMassStorageDeviceSpace> ReUsbMassStorageDeviceSpaceCalc()
        {
            var active = ActiveUsbMassStorageDeviceData;
            if (active == null)
                return new Result<IUsbMassStorageDeviceSpace>(ErrorCode.USB_EXCEPTION_ERROR, ErrorCode.USB_EXCEPTION_ERROR_MSG);

            var result = active.ReSpaceCalc();
            if (result.IsError)
                return Result<IUsbMassStorageDeviceSpace>.ConvertErrorResult(result);

            return new Result<IUsbMassStorageDeviceSpace>(
                new UsbMassStorageDeviceSpace(active.Capacity, active.FreeSpace, active.OccupiedSpace));
        }

        /// <summary>
        /// The stick over the device's mass-storage interface (SCSI, bulk-only, with a bulk endpoint each
        /// way), or null when it has none.
        /// </summary>
        public IUsbMassStorageDevice GetUsbMassStorageDevice(UsbDevice usbDevice)
        {
            for (var i = 0; i < usbDevice.InterfaceCount; i++)
            {
                var usbInterface = usbDevice.GetInterface(i);
                if (usbInterface.InterfaceClass != UsbClass.MassStorage
                    || usbInterface.InterfaceSubclass != SCSI_TRANSPARENT_SUBCLASS
                    || usbInterface.InterfaceProtocol != BULK_ONLY_PROTOCOL)
                    continue;

                UsbEndpoint inEndpoint = null, outEndpoint = null;
                for (var j = 0; j < usbInterface.EndpointCount; j++)
                {
                    var endpoint = usbInterface.GetEndpoint(j);
                    if (endpoint.Type != UsbAddressing.XferBulk)
                        continue;

                    if (endpoint.Direction == UsbAddressing.In)
                        inEndpoint = endpoint;
                    else
                        outEndpoint = endpoint;
                }

                if (inEndpoint != null && outEndpoint != null)
                    return new UsbMassStorageDevice(usbManager, usbDevice, usbInterface, outEndpoint, inEndpoint);
            }

            return null;
        }

        public bool IsMassStorage(UsbDevice usbDevice) => GetUsbMassStorageDevice(usbDevice) != null;

        public bool HasPermission(IUsbMassStorageDevice usbMassStorageDevice) => usbManager.HasPermission(usbMassStorageDevice.UsbDevice);

        #endregion

        #region Internal methods

        internal void OnRequestGranted(UsbDevice usbDevice) => OnDeviceAttached(usbDevice);

        internal void OnDeviceAttached(UsbDevice usbDevice)
        {
            if (IsMassStorage(usbDevice))
                _ = AttachAsync(usbDevice);
        }

        internal void OnDeviceDetached(UsbDevice usbDevice)
        {
            extractedDevices.Remove(usbDevice.DeviceId);

            var data = storageDevices.FirstOrDefault(it => it.Device?.UsbDevice.DeviceId == usbDevice.DeviceId);
            if (data != null)
                RemoveDevice(data, safe: false);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Sets up again every stick plugged in now (an extracted one stays out until it is unplugged),
        /// keeps the active one if it is still there, else makes the first one active. The listener gets
        /// OnInited with the active stick (null for none).
        /// </summary>
        protected virtual async Task<Result<bool>> InternalInit(Context contextWrapper)
        {
            if (usbManager == null)
            {
                var error = new Error(ErrorCode.USB_INIT_ERROR, ErrorCode.USB_INIT_ERROR_MSG);
                usbDevicesListener?.OnInitError(error);
                return error;
            }

            var activeUuid = ActiveUsbMassStorageDeviceData?.Uuid;
            storageDevices.Clear();
            foreach (var usbDevice in usbManager.DeviceList.Values)
            {
                if (extractedDevices.ContainsKey(usbDevice.DeviceId) || !IsMassStorage(usbDevice))
                    continue;

                // Without a mounted folder left there is no stick to set up for this device.
                var uuid = FindMountedUuids().FirstOrDefault();
                if (uuid == null)
                    break;

                var result = await SetupDevice(usbDevice, uuid);
                if (result.IsError)
                    usbDevicesListener?.OnInitError(Result<bool>.ConvertErrorResult(result));
                else
                    storageDevices.Add(result.Data);
            }

            ActiveUsbMassStorageDeviceData = storageDevices.FirstOrDefault(it => it.Uuid == activeUuid) ?? storageDevices.FirstOrDefault();
            usbDevicesListener?.OnInited(ActiveUsbMassStorageDeviceData);
            return new Result<bool>(true);
        }

        /// <summary>
        /// An attached stick became the active one.
        /// </summary>
        protected virtual void OnAttachActiveDevice(IUsbMassStorageDeviceData device)
        {
        }

        /// <summary>
        /// The active stick was detached or extracted.
        /// </summary>
        protected virtual void OnDetachDevice(IUsbMassStorageDeviceData device)
        {
        }

        /// <summary>
        /// Another stick became the active one (the second is the one active before, if any).
        /// </summary>
        protected virtual void OnChangeActiveUsbMassStorageDevice(IUsbMassStorageDeviceData usbMassStorageDevice, IUsbMassStorageDeviceData secondUsbMassStorageDevice = null)
        {
            usbDevicesListener?.OnDeviceChanged(usbMassStorageDevice, secondUsbMassStorageDevice);
        }

        #endregion

        #region Private methods

        private void SetContext(Context newContext)
        {
            if (usbReceiver != null)
                context.UnregisterReceiver(usbReceiver);

            context = newContext;
            usbManager = newContext.GetSystemService(Context.UsbService) as UsbManager;

            usbReceiver = new UsbReceiver(this);
            var filter = new IntentFilter(UsbReceiver.ACTION_USB_DEVICE_ATTACHED);
            filter.AddAction(UsbReceiver.ACTION_USB_DEVICE_DETACHED);
            filter.AddAction(UsbReceiver.ACTION_USB_PERMISSION);
            newContext.RegisterReceiver(usbReceiver, filter);
        }

        /// <summary>
        /// Waits for the stick to be mounted, sets it up and makes it the active one if there is none.
        /// A stick never mounted (its file system is not one the system reads) is reported as an
        /// invalid attach; several new mounts at once as devices that can't be told apart.
        /// </summary>
        private async Task AttachAsync(UsbDevice usbDevice)
        {
            if (storageDevices.Any(it => it.Device?.UsbDevice.DeviceId == usbDevice.DeviceId))
                return;

            usbDevicesListener?.OnDeviceAttaching();
            try
            {
                var uuids = FindMountedUuids();
                for (var attempt = 1; uuids.Count == 0 && attempt < MOUNT_WAIT_ATTEMPTS && IsAttached(usbDevice); attempt++)
                {
                    await Task.Delay(MOUNT_WAIT_DELAY);
                    uuids = FindMountedUuids();
                }

                if (!IsAttached(usbDevice))
                    return;

                if (uuids.Count != 1)
                {
                    usbDevicesListener?.OnDeviceAttachError(uuids.Count == 0
                        ? new Error(ErrorCode.USB_INVALID_ATTACH_ERROR, ErrorCode.USB_INVALID_ATTACH_ERROR_MSG)
                        : new Error(ErrorCode.USB_EXCEPTION_ERROR, ErrorCode.USB_UNKNOWN_ATTACH_DEVS_ERROR_MSG));
                    return;
                }

                var result = await SetupDevice(usbDevice, uuids[0]);
                if (result.IsError)
                {
                    usbDevicesListener?.OnDeviceAttachError(Result<bool>.ConvertErrorResult(result));
                    return;
                }

                var data = result.Data;
                storageDevices.Add(data);
                var isActive = ActiveUsbMassStorageDeviceData == null;
                if (isActive)
                {
                    ActiveUsbMassStorageDeviceData = data;
                    OnAttachActiveDevice(data);
                }

                usbDevicesListener?.OnDeviceAttached(data, isActive);
            }
            catch (Exception e)
            {
                usbDevicesListener?.OnDeviceAttachError(new Error(ErrorCode.USB_EXCEPTION_ERROR, $"{ErrorCode.USB_EXCEPTION_ERROR_MSG}: {e.Message}"));
            }
        }

        private async Task<Result<IUsbMassStorageDeviceData>> SetupDevice(UsbDevice usbDevice, string uuid)
        {
            var device = GetUsbMassStorageDevice(usbDevice);
            var result = await device.Init(uuid, 0, 0);
            if (result.IsError)
                return Result<IUsbMassStorageDeviceData>.ConvertErrorResult(result);

            if (!result.Data)
                return new Result<IUsbMassStorageDeviceData>(ErrorCode.USB_INIT_ERROR, ErrorCode.USB_INIT_ERROR_MSG);

            return new Result<IUsbMassStorageDeviceData>(new UsbMassStorageDeviceData(device));
        }

        private void RemoveDevice(IUsbMassStorageDeviceData data, bool safe)
        {
            storageDevices.Remove(data);
            var isActive = data == ActiveUsbMassStorageDeviceData;
            if (isActive)
            {
                ActiveUsbMassStorageDeviceData = null;
                OnDetachDevice(data);
            }

            usbDevicesListener?.OnDeviceDetached(data, isActive, safe);

            // A stick still in use takes the place of the active one.
            if (isActive && storageDevices.Any())
                ChangeActive(storageDevices.First());
        }

        private void ChangeActive(IUsbMassStorageDeviceData data)
        {
            var previous = ActiveUsbMassStorageDeviceData;
            ActiveUsbMassStorageDeviceData = data;
            OnChangeActiveUsbMassStorageDevice(data, previous);
        }

        private Result<bool> ExtractError(string message)
        {
            var error = new Error(ErrorCode.USB_EXTRACT_ERROR, message);
            usbDevicesListener?.OnDeviceDeattachError(error);
            return error;
        }

        /// <summary>
        /// The uuids of the mounted sticks that no stick in use or extracted has, in name order.
        /// </summary>
        private List<string> FindMountedUuids()
        {
            if (!Directory.Exists(MEDIA_PATH))
                return new List<string>();

            return Directory.GetDirectories(MEDIA_PATH)
                .Select(Path.GetFileName)
                .Where(uuid => storageDevices.All(it => it.Uuid != uuid) && !extractedDevices.ContainsValue(uuid))
                .OrderBy(uuid => uuid, StringComparer.Ordinal)
                .ToList();
        }

        private bool IsAttached(UsbDevice usbDevice) => usbManager.DeviceList.Values.Any(it => it.DeviceId == usbDevice.DeviceId);

        #endregion

        #endregion
    }
}
