namespace Registrator.Core.Communication
{
    /// <summary>
    /// Values 0 and 1 are implicit. Every other value is explicit, so new members must not reuse 7,
    /// 100, 101, 200 or 251–255.
    /// </summary>
    public enum CommunicationErrors
    {
        /// <summary>
        /// 0 means no error. It is also the default value of the enum.
        /// </summary>
        None,
        Undefined,
        
        /// <summary>
        /// Неисправность датчика
        /// </summary>
        JalmenexSensorError = 7,

        /// <summary>
        /// Переключение на канал (данные не записываются)
        /// </summary>
        ChannelAdded_NoData = 100,

        /// <summary>
        /// Отключение канала (данные не записываются)
        /// </summary>
        ChannelRemoved_NoData = 101,

        /// <summary>
        /// Включение регистратора (данные до этого времени могут быть неполными)
        /// </summary>
        Registrator_turnedOn = 200,

        /// <summary>
        /// Ошибка конвертирования данных
        /// </summary>
        ConvertError = 251,

        /// <summary>
        /// Ошибка протакола, slave отдал ошибочную функцию.
        /// </summary>
        ModbusSlaveException = 252,

        /// <summary>
        /// Ошибка протокола, slave отдал ошибочный адрес или ответ.
        /// </summary>
        InvalidRequest = 253,

        /// <summary>
        /// Реализация все нереализованных методов интерфейса.
        /// </summary>
        InterfaceNotImplemented = 254,

        /// <summary>
        /// Ошибка соединения с устройством.
        /// </summary>
        ConnectionError = 255,
        /// <summary>
        /// Настройки контроллера не заданы
        /// </summary>
        SetsControllerIsUndefined = 2,
        /// <summary>
        /// Истекло время инициализации соединения
        /// </summary>
        InitTimeout = 3,
    }
}
