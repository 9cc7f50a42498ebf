using Jalmenex.Base.Db;

namespace Registrator.DAL.Db.Models
{
    /// <summary>
    /// Интерфейс записи в базе данных (без типа данных)
    /// </summary>
    public interface IBaseDbData { }

    /// <summary>
    /// Интерфейс записи в базе данных
    /// </summary>
    /// <typeparam name="T">Тип данных записи</typeparam>
    /// <typeparam name="TId">Тип идентификатора записи</typeparam>
    public interface IBaseDbData<T, TId> : IBaseDbData, IBaseData<TId>
    {
        /// <summary>
        /// Установить значения записи из данных
        /// </summary>
        /// <param name="data">Данные</param>
        void Set(T data);
    }
}
