namespace Registrator.DAL.Db.Models
{
    /// <summary>
    /// Интерфейс данных реле
    /// </summary>
    public interface IRelayData : IDataItem<long, double>, IBaseDbData<IRelayData, long>, IEquatable<IRelayData>
    {
        /// <summary>
        /// Идентификатор реле
        /// </summary>
        int RelayId { get; }
    }
}
