using System;

namespace Registrator.DAL.Db.Models
{
    /// <summary>
    /// Интерфейс данных тревог
    /// </summary>
    public interface IAlarmData : IBaseDataItem<long>, IBaseDbData<IAlarmData, long>, IEquatable<IAlarmData>
    {
        /// <summary>
        /// Ключ локализации для сообщения тревоги
        /// </summary>
        string Tag { get; }
        /// <summary>
        /// Сообщение тревоги
        /// </summary>
        string Message { get; }
        /// <summary>
        /// Номер канала тревоги
        /// </summary>
        byte ChannelNumber { get; }
        /// <summary>
        /// Тип события тревоги 
        /// </summary>
        int EventType { get; }
        /// <summary>
        /// Категория события тревоги 
        /// </summary>
        int EventCategory { get; }
        /// <summary>
        /// Активность тревоги 
        /// </summary>
        bool IsActive { get; }
        /// <summary>
        /// Статус чтения тревоги 
        /// </summary>
        bool IsReaded { get; set; }
        /// <summary>
        /// Дата и время прочтения тревоги 
        /// </summary>
        long ReadDateTime { get; set; }
        /// <summary>
        /// Прочитать тревогу
        /// </summary>
        void Read();
    }
}
