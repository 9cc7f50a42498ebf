/*
 * Holds a snapshot of a device's name, uuid and space figures, given directly or copied from an
 * IUsbMassStorageDevice. ReSpaceCalc refreshes the snapshot: for a UsbMassStorageDevice it asks
 * the device to recalculate and copies its figures, and for any other or null Device it queries
 * StatFs on its own mount path.
 */
using Android.Hardware.Usb;
using Jalmenex.Base;

namespace UsbFlash.Android.Data
{
    /// <summary>
    /// Класс для ассоциации usb-устройства его свойствами.
    /// </summary>
    internal sealed class UsbMassStorageDeviceData : IUsbMassStorageDeviceData
    {
        #region Properties

        /// <summary>
        /// Наименование производителя устройства.
        /// </summary>
        public string ManufactureName { get; }

        /// <summary>
        /// Уникальный id устройства.
        /// </summary>
        public string Uuid { get; }

        /// <summary>
        /// Путь к устройству.
        /// </summary>
        public string Path => $"/mnt/media_rw/{Uuid}";

        /// <summary>
        /// Объем памяти устройства, байт.
        /// </summary>
        public long Capacity { get; internal set; }

        /// <summary>
        /// Занятый объем памяти устройства, байт.
        /// </summary>
        public long OccupiedSpace { get; internal set; }

        /// <summary>
        /// Свободный объем памяти устройства, байт.
        /// </summary>
        public long FreeSpace { get; internal set; }

        /// <summary>
        /// Обернутое устройство.
        /// </summary>
        public IUsbMassStorageDevice Device { get; internal set; }

        #endregion

        #region Methods

        #region Public methods

        public Result<bool> ReSpaceCalc()
        {
            // The pattern also fails when Device is null, as after the first constructor, so that
            // case reads the path directly.
            if (!(Device is UsbMassStorageDevice wrappedDevice))
            {
                var capacityCalcResult = UsbMassStorageDeviceSpace.SpaceCalc(Path);

                if (capacityCalcResult.IsError)
                    return Result<IUsbMassStorageDeviceSpace>.ConvertErrorResult(capacityCalcResult);

                var capacityData = capacityCalcResult.Data;

                Capacity = capacityData.Capacity;
                FreeSpace = capacityData.FreeSpace;
                OccupiedSpace = capacityData.OccupiedSpace;

                return new Result<bool>(true);
            }

            var result = wrappedDevice.ReSpaceCalc();
            if (result.IsError)
                return result;

            // Copied after the device updates its own fields, so both objects agree.
            Capacity = Device.Capacity;
            OccupiedSpace = Device.OccupiedSpace;
            FreeSpace = Device.FreeSpace;

            return result;
        }
        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// No Device is set, so ReSpaceCalc always takes the StatFs branch for this instance.
        /// </summary>
        public UsbMassStorageDeviceData(string uuid, long capacity, long occupiedSpace, long freeSpace, string manufactureName)
        {
            Uuid = uuid;
            ManufactureName = manufactureName;

            Capacity = capacity;
            OccupiedSpace = occupiedSpace;
            FreeSpace = freeSpace;
        }

        /// <summary>
        /// The given uuid may differ from device.Uuid; Path uses the given one.
        /// </summary>
        public UsbMassStorageDeviceData(string uuid, IUsbMassStorageDevice device)
        {
            Uuid = uuid;
            Device = device;

            ManufactureName = device.ManufactureName;

            // Read first because a UsbMassStorageDevice may fill OccupiedSpace and FreeSpace
            // during its lazy StatFs lookup here, so the next two lines see those values.
            Capacity = device.Capacity;
            OccupiedSpace = device.OccupiedSpace;
            FreeSpace = device.FreeSpace;
        }

        /// <summary>
        /// Takes the uuid from the device, which UsbMassStorageDevice sets only in SetupDevice.
        /// </summary>
        public UsbMassStorageDeviceData(IUsbMassStorageDevice device)
        {
            Uuid = device.Uuid;
            Device = device;

            ManufactureName = device.ManufactureName;

            Capacity = device.Capacity;
            OccupiedSpace = device.OccupiedSpace;
            FreeSpace = device.FreeSpace;
        }

        #endregion
    }
}
