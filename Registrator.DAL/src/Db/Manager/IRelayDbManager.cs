using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Db.Manager
{
    /// <summary>
    /// Интерфейс менеджера БД конфигурации реле
    /// </summary>
    public interface IRelayDbManager : IDbManager<RelayConfData, IRelayConfData, int>
    {
    }
}
