namespace Registrator.DAL.Db.Models
{
    /// <summary>
    /// Интерфейс записи в базе данных
    /// </summary>
    /// <typeparam name="TValue">Значение данных</typeparam>
    public interface IDataItem<TId, TValue> : IBaseDataItem<TId>
    {
        /// <summary>
        /// Значение данных
        /// </summary>
        TValue Value { get; }
        /// <summary>
        /// Код ошибки данных
        /// </summary>
        short ErrorCode { get; }
    }
}
