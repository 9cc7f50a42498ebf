using System;

namespace Registrator.DAL.Db.Models
{
    /// <summary>
    /// Интерфейс данных события
    /// </summary>
    public interface IEventData : IBaseDataItem<long>, IBaseDbData<IEventData, long>, IEquatable<IEventData>
    {
        /// <summary>
        /// Значение события
        /// </summary>
        string Value { get; }
        /// <summary>
        /// Тип события
        /// </summary>
        int EventType { get; }
        /// <summary>
        /// Категория события
        /// </summary>
        int EventCategory { get; }
        /// <summary>
        /// Номер канала
        /// </summary>
        byte ChannelNumber { get; }
        /// <summary>
        /// Идентификатор пользователя
        /// </summary>
        int UserId { get; }
        /// <summary>
        /// Имя пользователя
        /// </summary>
        string UserName { get; }
    }
}
