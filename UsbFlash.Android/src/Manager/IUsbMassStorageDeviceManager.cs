using System.Collections.Generic;
using Android.Hardware.Usb;
using UsbFlash.Android.Data;

namespace UsbFlash.Android.Manager
{
    /// <summary>
    /// Интерфейс для управлением доступом usb-устройств.
    /// </summary>
    public interface IUsbMassStorageDeviceManager
    {
        /// <summary>
        /// Ассоциирует usb-устройство <see cref="UsbDeviceController"/> с usb-устройством.
        /// </summary>
        /// <param name="usbDevice">Ассоциированное usb-устройство.</param>
        /// <returns></returns>
        IUsbMassStorageDevice GetUsbMassStorageDevice(UsbDevice usbDevice);

        /// <summary>
        /// Получение всех usb-устройств.
        /// </summary>
        /// <returns></returns>
        IEnumerable<IUsbMassStorageDevice> GetUsbMassStorageDevices();

        /// <summary>
        /// Проверка, является ли usb-устргойство usb-флеш-накопителем.
        /// </summary>
        /// <param name="usbDevice">Usb-устройство.</param>
        /// <returns></returns>
        bool IsMassStorage(UsbDevice usbDevice);

        /// <summary>
        /// Проверяет наличие доступа к usb-устройству <see cref="UsbDeviceController"/>.
        /// </summary>
        /// <param name="usbMassStorageDevice">Usb-устройство.</param>
        /// <returns></returns>
        bool HasPermission(IUsbMassStorageDevice usbMassStorageDevice);
    }
}
