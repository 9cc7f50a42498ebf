using Jalmenex.Base;
using Jalmenex.Base.Db;
using Registrator.DAL.Db.Models;
using System.Collections.Generic;

namespace Registrator.DAL.Db.Manager
{
    /// <summary>
    /// Интерфейс менеджера БД записи и чтения данных
    /// </summary>
    /// <typeparam name="TDataDb">Тип записи в базе данных</typeparam>
    /// <typeparam name="T">Тип данных записи и чтения</typeparam>
    /// <typeparam name="TId">Тип идентификатора записи в базе данных</typeparam>
    public interface IDbManager<TDataDb, T, TId> : Jalmenex.Base.Db.IDbManager<T, TId>, IDbRWManager<TDataDb, T, TId> where T : IBaseData<TId> where TId : struct, System.IConvertible where TDataDb : class, IBaseDbData<T, TId>, new()
    {
        /// <summary>
        /// Установить статус удаления для записи
        /// </summary>
        /// <param name="id">Идентификатор</param>
        /// <returns></returns>
        DALResult MarkForDeletion(int id);
        /// <summary>
        /// Получить все записи по статусу удаления
        /// </summary>
        /// <param name="delete">Статус удаления</param>
        /// <returns></returns>
        Result<IEnumerable<T>> GetAllByMarked(bool delete);
        /// <summary>
        /// Получить старые записи (по времени)
        /// </summary>
        /// <param name="time">Время</param>
        /// <returns></returns>
        Result<IEnumerable<T>> GetOldAll(long time);
        /// <summary>
        /// удалить старые записи
        /// </summary>
        /// <param name="time">Время</param>
        /// <returns></returns>
        DALResult RemoveOldAll(long time);
        /// <summary>
        /// Получить кол-во записей
        /// </summary>
        /// <param name="marked">Статус удаления</param>
        /// <returns>Возвращает кол-во записей</returns>
        DALResult Count(bool marked);
    }

    /// <summary>
    /// Интерфейс менеджера БД для записи и чтения данных в одной транзакции
    /// </summary>
    /// <typeparam name="TDataDb">Тип записи в базе данных</typeparam>
    /// <typeparam name="T">Тип данных записи и чтения</typeparam>
    /// <typeparam name="TId">Тип идентификатора записи</typeparam>
    public interface IDbRWManager<TDataDb, T, TId> : Jalmenex.Base.Db.IDbRWManager<T, TId> where T : IBaseData<TId> where TId : struct, System.IConvertible where TDataDb : class, IBaseDbData<T, TId>, new()
    {
        /// <summary>
        /// Отредактировать записи в БД
        /// </summary>
        /// <param name="modelList">Список параметров записей для редактирования</param>
        /// <returns></returns>
        Result<int> Edit(IEnumerable<TDataDb> modelList);
    }
}
