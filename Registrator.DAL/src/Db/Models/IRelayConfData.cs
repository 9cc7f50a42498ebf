using Jalmenex.Base.Db;

namespace Registrator.DAL.Db.Models
{
    /// <summary>
    /// Интерфейс конфигурационных данных реле
    /// </summary>
    public interface IRelayConfData : IBaseData<int>, IEquatable<IRelayConfData>, IBaseDbData<IRelayConfData, int>
    {
        /// <summary>
        /// Идентификатор канала реле
        /// </summary>
        int ChannelId { get; }
        /// <summary>
        /// Идентификатор устройства реле
        /// </summary>
        int DeviceId { get; }
        /// <summary>
        /// Номер канала реле
        /// </summary>
        byte Number { get; }
        /// <summary>
        /// Выражение по каналам для реле
        /// </summary>
        string Expression { get; }
        /// <summary>
        /// Кодовое обозначение физического параметра значения реле
        /// </summary>
        string ParamCode { get; }
        /// <summary>
        /// Регистр для удаленного чтения данных
        /// </summary>
        int RegisterAddress { get; }
    }
}
