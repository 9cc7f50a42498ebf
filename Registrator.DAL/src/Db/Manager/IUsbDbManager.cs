using System.Collections.Generic;
using System.Threading.Tasks;
using Jalmenex.Base;
using Jalmenex.Base.Db;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Db.Manager
{
    /// <summary>
    /// Интерфейс для асинронного обращения к USB базе данных
    /// </summary>
    public interface IUsbDbAsyncManager : IDbAsyncManager<IUsbData, int>
    {
        /// <summary>
        /// Запрос выбранных данных
        /// </summary>
        /// <param name="uuid">Запрашиваемая метка</param>
        /// <returns>Возвращает результирующее значение или exception</returns>
        Task<Result<IUsbData>> Get(string uuid);

        /// <summary>
        /// Запрос для удаления данных
        /// </summary>
        /// <param name="uuid">Метка для удаления</param>
        /// <returns>Возвращает true или false успешности удаления или exception</returns>
        Task<Result<bool>> Remove(string uuid);

        /// <summary>
        /// Синхронный запрос с записью в базу данных
        /// </summary>
        /// <param name="action">Действие запроса</param>
        /// <returns>Возвращает true или false успешности или exception</returns>
        Task<Result<bool>> Do(System.Func<IUsbDbRwManager, Result<bool>> action);

        /// <summary>
        /// Синхронный запрос с записью и получением с базы данных с изменением одного значения
        /// </summary>
        /// <param name="action">Действие запроса</param>
        /// <returns>Возвращает действие или exception</returns>
        Task<Result<IUsbData>> Do(System.Func<IUsbDbRwManager, Result<IUsbData>> action);

        /// <summary>
        /// Синхронный запрос с записью и получением с базы данных с изменением нескольких значений
        /// </summary>
        /// <param name="action">Действие запроса</param>
        /// <returns>Возвращает действие или exception</returns>
        Task<Result<IEnumerable<IUsbData>>> Do(System.Func<IUsbDbRwManager, Result<IEnumerable<IUsbData>>> action);
    }

    /// <summary>
    /// Менеджер для записи и получения USB данных с потоковой безопасностью для base операций
    /// </summary>
    public interface IUsbDbRwManager : IDbRWManager<IUsbData, int>
    {
        /// <summary>
        /// Запрос выбранных данных
        /// </summary>
        /// <param name="uuid">Запрашиваемая метка</param>
        /// <returns>Возвращает результирующее значение или exception</returns>
        Result<IUsbData> Get(string uuid);

        /// <summary>
        /// Запрос для удаления данных
        /// </summary>
        /// <param name="uuid">Метка для удаления</param>
        /// <returns>Возвращает true или false успешности удаления или exception</returns>
        DALResult Remove(string uuid);
    }

    /// <summary>
    /// Интерфейс менеджера БД USB устройств
    /// </summary>
    public interface IUsbDbManager : Jalmenex.Base.Db.IDbManager<IUsbData, int>, IUsbDbRwManager
    {
        /// <summary>
        /// Сбрасывать ли изменения сразу после записи
        /// </summary>
        bool IsFlush { get; set; }
        /// <summary>
        /// Сбросить изменения
        /// </summary>
        void Flush();
    }
}
