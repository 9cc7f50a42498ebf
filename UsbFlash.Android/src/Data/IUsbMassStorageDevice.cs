using System.Threading.Tasks;
using Android.Hardware.Usb;
using Jalmenex.Base;
using UsbFlash.Android.Manager;

namespace UsbFlash.Android.Data
{
    /// <summary>
    /// Информация о подключенном usb-устройстве.
    /// </summary>
    public interface IUsbMassStorageDevice
    {
        #region Properties

        /// <summary>
        /// Наименование производителя устройства.
        /// </summary>
        string ManufactureName { get; }

        /// <summary>
        /// Наименование программной части устройства.
        /// </summary>
        string ProductName { get; }

        /// <summary>
        /// Уникальный id устройства.
        /// </summary>
        string Uuid { get; }

        /// <summary>
        /// Путь к устройству.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Ассоциированное с реальным usb-устройством.
        /// </summary>
        UsbDevice UsbDevice { get; }

        /// <summary>
        /// The interface whose endpoints are used for communication.
        /// </summary>
        UsbInterface UsbInterface { get; }

        /// <summary>
        /// Признак участия устрйоства в работе.
        /// </summary>
        bool IsInited { get; }

        /// <summary>
        /// Объем памяти устройства, в байтах.
        /// </summary>
        long Capacity { get; }

        /// <summary>
        /// Занятый объем памяти устройства, в байтах.
        /// </summary>
        long OccupiedSpace { get; }

        /// <summary>
        /// Свободный объем памяти устройства.
        /// </summary>
        long FreeSpace { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Инициализация usb-устройства.
        /// </summary>
        /// <param name="uuid">Уникальный id устройства.</param>
        /// <param name="startDelay"></param>
        /// <param name="delay">Задержка чтения в случае ошибки.</param>
        /// <param name="isSystem"></param>
        Task<Result<bool>> Init(string uuid, int startDelay, int delay, bool isSystem = true);

        /// <summary>
        /// Закрытие соединения с usb-устройством.
        /// </summary>
        void Close();

        /// <summary>
        /// Проверяет наличие доступа к usb-устройству при помощи <see cref="IUsbMassStorageDeviceManager"/>.
        /// </summary>
        /// <returns></returns>
        bool HasPermission();

        #endregion
    }
}
