using Jalmenex.Base.Db;

namespace Registrator.DAL.Db.Models
{
    /// <summary>
    /// Интерфейс записи данных с датой и временем
    /// </summary>
    /// <typeparam name="TId">Тип идентификатора записи</typeparam>
    public interface IBaseDataItem<TId> : IBaseData<TId>
    {
        /// <summary>
        /// Дата и время записи
        /// </summary>
        long DateTime { get; }
    }
}
