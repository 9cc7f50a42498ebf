/*
 * Holds the total, free and used bytes of a mounted volume and builds them from Android's StatFs.
 * SpaceCalc turns each failure, an empty path or an exception, into an error Result with code
 * USB_EXCEPTION_ERROR instead of throwing.
 */
using System;
using Android.OS;
using Jalmenex.Base;

namespace UsbFlash.Android.Data
{
    /// <summary>
    /// Информация о памяти usb-устройства.
    /// </summary>
    internal class UsbMassStorageDeviceSpace : IUsbMassStorageDeviceSpace
    {
        #region Properties

        /// <summary>
        /// Объем памяти устройства, байт.
        /// </summary>
        public long Capacity { get; private set; }

        /// <summary>
        /// Свободный объем памяти устройства, байт.
        /// </summary>
        public long FreeSpace { get; private set; }

        /// <summary>
        /// Занятый объем памяти устройства, байт.
        /// </summary>
        public long OccupiedSpace { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Derives used space, e.g. capacity 8000 and free 3000 give occupied 5000.
        /// </summary>
        public UsbMassStorageDeviceSpace(long capacity, long freeSpace) 
            : this(capacity, freeSpace, capacity - freeSpace) { }

        public UsbMassStorageDeviceSpace(long capacity, long freeSpace, long occupiedSpace) 
        {
            Capacity = capacity;
            FreeSpace = freeSpace;

            OccupiedSpace = occupiedSpace;
        }

        #endregion

        #region Methods

        #region Internal methods

        /// <summary>
        /// Рассчитывает информацию о памяти usb-устройства по указанному пути.
        /// </summary>
        /// <param name="path">Путь к usb-устройству.</param>
        /// <returns></returns>
        internal static Result<IUsbMassStorageDeviceSpace> SpaceCalc(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                    return new Result<IUsbMassStorageDeviceSpace>(ErrorCode.USB_EXCEPTION_ERROR, 
                        $"{ErrorCode.USB_INIT_ERROR_MSG}: Не корректный путь");

                // AvailableBytes counts only space open to applications, so used space here is
                // total minus that.
                var stats = new StatFs(path);
                var usbMassStorageDeviceSpace = new UsbMassStorageDeviceSpace(stats.TotalBytes, stats.AvailableBytes);
                // Reached only when the lines above succeed; an exception skips it.
                stats.Dispose();

                return new Result<IUsbMassStorageDeviceSpace>(usbMassStorageDeviceSpace);
            }
            catch (Exception e)
             {
                // The message joins the init error text with the exception message.
                return new Result<IUsbMassStorageDeviceSpace>(ErrorCode.USB_EXCEPTION_ERROR, $"{ErrorCode.USB_INIT_ERROR_MSG}: {e.Message}");
            }
        }

        #endregion

        #endregion
    }
}
