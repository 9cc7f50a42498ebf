namespace Registrator.DAL.Db.Models
{
    /// <summary>
    /// Интерфейс данных канала
    /// </summary>
    public interface IChannelData : IDataItem<long, double>, IBaseDbData<IChannelData, long>, IEquatable<IChannelData>
    {
        /// <summary>
        /// Идентификатор канала
        /// </summary>
        byte ChannelId { get; }
    }   
}
