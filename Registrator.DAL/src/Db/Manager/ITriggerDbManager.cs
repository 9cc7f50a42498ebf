using Registrator.DAL.Db.Models;
using Jalmenex.Base;

namespace Registrator.DAL.Db.Manager
{
    /// <summary>
    /// Интерфейс менеджера БД записи и чтения хранения триггерных событий 
    /// </summary>
    public interface ITriggerDbManager : IDbManager<TriggerData, ITriggerData, int>
    {
        /// <summary>
        /// Добавить триггерное событие
        /// </summary>
        /// <param name="key">Ключ триггерного события</param>
        /// <param name="value">Значение триггерного события</param>
        /// <returns></returns>
        Result<int> Add(string key, int value);
        /// <summary>
        /// Получить триггерное событие по ключу
        /// </summary>
        /// <param name="key">Ключ для получения триггерного события</param>
        /// <returns>Возвращает перечисление триггерных событий</returns>
        Result<ITriggerData> GetByKey(string key);
        /// <summary>
        /// Отредактировать триггерное событие по ключу
        /// </summary>
        /// <param name="key">Ключ триггерного события</param>
        /// <param name="value">Значение триггерного события</param>
        /// <returns></returns>
        DALResult EditByKey(string key, int value);
        /// <summary>
        /// Удалить триггерное событие по ключу
        /// </summary>
        /// <param name="key">Ключ для удаления триггерного события</param>
        /// <returns></returns>
        DALResult RemoveByKey(string key);
    }
}
