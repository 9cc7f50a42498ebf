using Jalmenex.Base;

namespace UsbFlash.Android.Data
{
    /// <summary>
    /// Интерфейс для распределения информации о usb-устройстве.
    /// </summary>
    public interface IUsbMassStorageDeviceData
    {
        /// <summary>
        /// The figures here are a stored copy. ReSpaceCalc brings them up to date.
        /// </summary>
        string ManufactureName { get; }

        string Uuid { get; }
        string Path { get; }

        long Capacity { get; }
        long OccupiedSpace { get; }
        long FreeSpace { get; }

        /// <summary>
        /// Null for data created without a device.
        /// </summary>
        IUsbMassStorageDevice Device { get; }

        /// <summary>
        /// Перерасчет информации о памяти usb-устройства.
        /// </summary>
        Result<bool> ReSpaceCalc();
    }
}
