namespace Registrator.Core.Models.Managment
{

    /// <summary>
    /// `None` (0) means success.
    /// </summary>
    public enum DeviceError
    {
        None,

        /// <summary>
        /// Внутренняя ошибка
        /// </summary>
        InternalError,

        /// <summary>
        /// Конфликт по адресу
        /// </summary>
        DeviceConflictAddress,

        /// <summary>
        /// Конфликт по имени
        /// </summary>
        DeviceConflictName,

        /// <summary>
        /// Недостаточно данных для заполнения
        /// </summary>        
        NotEnoughData,

        /// <summary>
        /// Устройство используется каналами
        /// </summary>
        DeviceIsUsed,

        /// <summary>
        /// Устройство не найдено
        /// </summary>
        NotFound,
        /// <summary>
        /// Неизвестная ошибка устройства
        /// </summary>
        UnknownError,
        /// <summary>
        /// Ошибка порта
        /// </summary>
        PortError,
    }
}
