using Jalmenex.Base.Db;
using Registrator.DAL.Db.Models;
using System.Collections.Generic;

namespace Registrator.DAL.Db.Manager
{
    /// <summary>
    /// Интерфейс менеджера БД конфигураций
    /// </summary>
    public interface IConfDbManager : IDbManager
    {
        /// <summary>
        /// БД конфигурации каналов
        /// </summary>
        IChannelDbManager ChannelDbManager {  get; }        
        /// <summary>
        /// БД конфигурации устройств
        /// </summary>
        IDeviceDbManager DeviceDbManager { get; }        
        /// <summary>
        /// БД конфигурации реле
        /// </summary>
        IRelayDbManager RelayDbManager { get; }
        /// <summary>
        /// БД пользователей
        /// </summary>
        IUserDbManager UserDbManager { get; }        
        /// <summary>
        /// Заменить конфигурационные данные
        /// </summary>
        /// <param name="channelConf">Конфигурация каналов</param>
        /// <param name="deviceConf">Конфигурация устройств</param>
        /// <param name="relayConf">Конфигурация реле</param>
        /// <returns></returns>
        DALResult Replace(IEnumerable<IChannelConfData> channelConf, IEnumerable<IDeviceConfData> deviceConf, IEnumerable<IRelayConfData> relayConf);
        /// <summary>
        /// Удалить все записи
        /// </summary>
        /// <returns></returns>
        DALResult RemoveAll();
    }
}
