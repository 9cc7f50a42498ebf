using Jalmenex.Base;
using UsbFlash.Android.Data;

namespace UsbFlash.Android
{
    /// <summary>
    /// Интерфейс слушателя для отслеживания событий подключения/ отсоединения/ предназначения для работы usb-устройств.
    /// </summary>
    public interface IUsbDevicesListener
    {
        /// <summary>
        /// Событие неопознанного подключения usb-устройств.
        /// </summary>
        void OnDeviceAttaching();

        /// <summary>
        /// Событие подключения usb-устройства.
        /// </summary>
        void OnDeviceAttached(IUsbMassStorageDeviceData usbMassStorageDevice, bool isActive);

        /// <summary>
        /// Событие неопознанного отключения usb-устройства.
        /// </summary>
        void OnDeviceDetached(IUsbMassStorageDeviceData usbMassStorageDevice, bool isActive, bool safe);

        /// <summary>
        /// События смены доступных usb-устройств.
        /// </summary>
        void OnDeviceChanged(IUsbMassStorageDeviceData usbMassStorageDevice, IUsbMassStorageDeviceData secondUsbMassStorageDevice = null);

        /// <summary>
        /// Событий успешной Инициализации usb-устройства согласно его id и delay.
        /// </summary>
        /// <param name="usbMassStorageDevice"></param>
        void OnInited(IUsbMassStorageDeviceData usbMassStorageDevice);

        /// <summary>
        /// Событие ошибки доступа к usb-устройствам.
        /// </summary>
        /// <param name="error">Информация об ошибках.</param>
        void OnDeviceAttachError(Error error);

        /// <summary>
        /// Событие ошибки инициализации usb-устройства.
        /// </summary>
        /// <param name="error">Информация об ошибках.</param>
        void OnInitError(Error error);

        /// <summary>
        /// Событие ошибки извлечения usb-устройства.
        /// </summary>
        void OnDeviceDeattachError(Error error);
    }
}
