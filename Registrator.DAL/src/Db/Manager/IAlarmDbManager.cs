using Jalmenex.Base;
using Registrator.DAL.Db.Models;
using System.Collections.Generic;

namespace Registrator.DAL.Db.Manager
{
    /// <summary>
    /// Интерфейс менеджера БД Тревоги
    /// </summary>
    public interface IAlarmDbManager : IBaseDataDbManager<AlarmData, IAlarmData>
    {
        /// <summary>
        /// Добавить тревогу
        /// </summary>
        /// <param name="dateTime">Дата создания тревоги</param>
        /// <param name="key">Ключ локализации для тревоги</param>
        /// <param name="message">Сообщение для тревоги</param>
        /// <param name="channelNumber">Номер канала</param>
        /// <param name="eventType">Тип события</param>
        /// <param name="eventCategory">Категория события</param>
        /// <param name="isActive">Статус - активна тревога/нет</param>
        /// <param name="isReaded">Статус - прочитана тревога/нет</param>
        /// <param name="readDateTime">(опционально) Дата прочтения тревоги</param>
        /// <returns>Возвращает идентификатор тревоги</returns>
        Result<long> Add(long dateTime, string key, string message, byte channelNumber, int eventType, int eventCategory, bool isActive = true, bool isReaded = false, long readDateTime = 0);
        /// <summary>
        /// Получить тревоги по ключу локализации
        /// </summary>
        /// <param name="tag">Ключ локализации</param>
        /// <returns>Возвращает перечисление тревог</returns>
        Result<IEnumerable<IAlarmData>> GetByTag(string tag);

        /// <summary>
        /// Удалить тревогу по ключу
        /// </summary>
        /// <param name="tag">Ключ локализации тревоги</param>
        /// <returns></returns>
        DALResult RemoveAllByTag(string tag);
        /// <summary>
        /// Удалить все записи
        /// </summary>
        /// <param name="ids">Идентификаторы для удаления</param>
        /// <returns></returns>
        DALResult Remove(IEnumerable<long> ids);
        /// <summary>
        /// Получить тревоги по номеру канала
        /// </summary>
        /// <param name="channelNumber">Номер канала</param>
        /// <returns>Возвращает перечисление тревог</returns>
        Result<IEnumerable<IAlarmData>> GetByChannelNumber(byte channelNumber);
        /// <summary>
        /// Получить тревоги по типу события
        /// </summary>
        /// <param name="eventType">Тип события</param>
        /// <returns>Возвращает перечисление тревог</returns>
        Result<IEnumerable<IAlarmData>> GetByEventType(int eventType);
        /// <summary>
        /// Получить тревоги по категории события
        /// </summary>
        /// <param name="eventCategory">Категория события</param>
        /// <returns>Возвращает перечисление тревог</returns>
        Result<IEnumerable<IAlarmData>> GetByEventCategory(int eventCategory);
        /// <summary>
        /// Получить тревоги по статусу - активен/неактивен
        /// </summary>
        /// <param name="isActive">Статус - активен/неактивен</param>
        /// <returns>Возвращает перечисление тревог</returns>
        Result<IEnumerable<IAlarmData>> GetByActive(bool isActive);
        /// <summary>
        /// Получить тревоги по статусу - прочитана/нет
        /// </summary>
        /// <param name="isReaded">Статус - прочитана/нет</param>
        /// <returns>Возвращает перечисление тревог</returns>
        Result<IEnumerable<IAlarmData>> GetByReading(bool isReaded);

        /// <summary>
        /// Alarm identifiers are long, unlike the int id used by the base GetAll overloads, so this
        /// overload selects alarms by their own record ids. It returns several alarms in one call
        /// instead of calling the manager once per id.
        /// </summary>
        Result<IEnumerable<IAlarmData>> Get(long[] ids);
    }
}
