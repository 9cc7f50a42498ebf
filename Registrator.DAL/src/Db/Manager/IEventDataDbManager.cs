using Jalmenex.Base;
using Registrator.DAL.Db.Models;
using System.Collections.Generic;

namespace Registrator.DAL.Db.Manager
{
    /// <summary>
    /// Интерфейс менеджера БД записи и чтения событий по типам
    /// </summary>
    public interface IEventDataDbManager : IBaseDataDbManager<EventData, IEventData>
    {
        /// <summary>
        /// Получить все записи по идентификатору типа события
        /// </summary>
        /// <param name="id">Идентификатор типа события</param>
        /// <returns></returns>
        Result<IEnumerable<IEventData>> GetAllByType(int id);
        /// <summary>
        /// Получить фильтрованные по дате прочитанные записи по идентификатору типа события
        /// </summary>
        /// <param name="id">Идентификатор типа события</param>
        /// <param name="startTime">Дата и время начала фильтрации</param>
        /// <param name="endTime">Дата и время окончания фильтрации</param>
        /// <returns></returns>
        Result<IEnumerable<IEventData>> GetAllByType(int id, long startTime, long endTime);
        /// <summary>
        /// Получить фильтрованные по дате прочитанные записи по массиву идентификаторов типов событий
        /// </summary>
        /// <param name="ids">Идентификатор массива типов события</param>
        /// <param name="startTime">Дата и время начала фильтрации</param>
        /// <param name="endTime">Дата и время окончания фильтрации</param>
        /// <returns></returns>
        Result<IDictionary<int, IEnumerable<IEventData>>> GetAllByType(int[] ids, long startTime, long endTime);
    }
}
