namespace Registrator.Core.Models.Managment
{

    /// <summary>
    /// `None` (0) means success.
    /// </summary>
    public enum ChannelError
    {
        None,

        /// <summary>
        /// Внутренняя ошибка
        /// </summary>
        InternalError,

        /// <summary>
        /// Канал с таким номером не найден.
        /// </summary>
        NotFound,

        /// <summary>
        /// Канал с таким номером уже существует
        /// </summary>
        ChannelNumberConflict,

        /// <summary>
        /// Канал с таким именем уже существует
        /// </summary>
        ChannelNameConflict,

        /// <summary>
        /// Параметр на устройстве не найден
        /// </summary>
        ParamNotFound,

        /// <summary>
        /// Недостаточно данных для заполнения
        /// </summary>
        NotEnoughData,
        /// <summary>
        /// Неизвестная ошибка канала
        /// </summary>
        UnknownError,
        /// <summary>
        /// Устройство не найдено
        /// </summary>
        DeviceNotFound,
        
    }
}
