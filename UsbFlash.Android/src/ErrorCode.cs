namespace UsbFlash.Android
{
    /// <summary>
    /// Error codes and user-facing messages. USB_EXCEPTION_ERROR_MSG and USB_INIT_ERROR_MSG have
    /// the same text, so callers cannot tell them apart by message.
    /// </summary>
    public static class ErrorCode
    {
        /// <summary>
        /// Ошибка инициализации Usb-устройства.
        /// </summary>
        public const int USB_EXCEPTION_ERROR = 101;

        /// <summary>
        /// Ошибка идентификации Usb-устройства.
        /// </summary>
        public const int USB_INVALID_ATTACH_ERROR = 102;

        /// <summary>
        /// Ошибка инициализации.
        /// </summary>
        public const int USB_INIT_ERROR = 103;

        /// <summary>
        /// Ошибка извлечения Usb-устройства.
        /// </summary>
        public const int USB_EXTRACT_ERROR = 104;

        /// <summary>
        /// Ошибка подключения к usb устройству.
        /// </summary>
        public const string USB_EXCEPTION_ERROR_MSG = "Ошибка подключения к usb-устройству";

        /// <summary>
        /// Ошибка инициализации.
        /// </summary>
        public const string USB_INIT_ERROR_MSG = "Ошибка подключения к usb-устройству";

        /// <summary>
        /// Ошибка идентификации Usb-устройства.
        /// </summary>
        public const string USB_INVALID_ATTACH_ERROR_MSG = "Usb-устройство некорректное. Отформатировать его?";

        /// <summary>
        /// Несколько usb-устройств подключены, конфликт с активным.
        /// </summary>
        public const string USB_UNKNOWN_ATTACH_DEVS_ERROR_MSG =
            "Ошибка идентификации usb-устройств. Используйте другое usb-устройство.";

        /// <summary>
        /// Ошибка извлечения Usb-устройства.
        /// </summary>
        public const string USB_EXTRACT_ERROR_MSG = "Ошибка извлечения usb-устройства или usb-устройство было извлечено.";

        /// <summary>
        /// Ошибка извлечения Usb-устройства, некорректный uuid устройства.
        /// </summary>
        public const string USB_EXTRACT_UUID_ERROR_MSG = "Ошибка извлечения usb-устройства: некорректный uuid.";
    }
}
