using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Db.Manager
{
    /// <summary>
    /// Интерфейс менеджера БД записи и чтения состояний реле
    /// </summary>
    public interface IRelayDataDbManager : IBaseDataDbManager<RelayData, IRelayData>
    {
    }
}
