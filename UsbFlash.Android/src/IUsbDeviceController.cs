using Android.Content;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalmenex.Base;
using UsbFlash.Android.Data;

namespace UsbFlash.Android
{
    /// <summary>
    /// Интерфейс для управления USB контроллером.
    /// </summary>
    public interface IUsbDeviceController
    {
        /// <summary>
        /// The device data currently in use.
        /// </summary>
        IUsbMassStorageDeviceData ActiveUsbMassStorageDeviceData { get; }

        /// <summary>
        /// Получение списка usb-устройств с его информацией.
        /// </summary>
        /// <returns>Список usb-устройств с его информацией.</returns>
        IEnumerable<IUsbMassStorageDeviceData> GetUsbMassStorageDevicesData();

        /// <summary>
        /// Получение списка USB накопителей (usb-устройств).
        /// </summary>
        /// <returns></returns>
        IEnumerable<IUsbMassStorageDevice> GetUsbMassStorageDevices();

        /// <summary>
        /// Инициализация usb устройства.
        /// </summary>
        /// <param name="context">Android context.</param>
        Task<Result<bool>> Init(Context context);

        /// <summary>
        /// Смена активного usb-устройства по его информации.
        /// </summary>
        /// <param name="data"></param>
        void SetActiveUsbMassStorageDevice(IUsbMassStorageDeviceData data);

        /// <summary>
        /// Смена активного usb-устройства по его id.
        /// </summary>
        /// <param name="uuid"></param>
        void SetActiveUsbMassStorageDevice(string uuid);

        /// <summary>
        /// Использует информацию нового контекста для переинициализации активного usb-устройства.
        /// </summary>
        /// <param name="contextWrapper">Новый контекст.</param>
        /// <param name="isReInit">Истина, если контроллер был определен вызовом запроса доступа к usb-устройству.</param>
        Task<Result<bool>> SetContextWrapper(Context contextWrapper, bool isReInit);

        /// <summary>
        /// Re-initializes with the context the controller already holds.
        /// </summary>
        Task<Result<bool>> ReInit();

        /// <summary>
        /// Извлечение usb-устройства.
        /// </summary>
        /// <param name="uuid">Id usb-устройства.</param>
        Result<bool> Extract(string uuid);

        /// <summary>
        /// Обновляет информацию о памяти активного usb-устройства.
        /// </summary>
        /// <returns></returns>
        Result<IUsbMassStorageDeviceSpace> ReUsbMassStorageDeviceSpaceCalc();
    }
}
