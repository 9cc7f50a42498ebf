using System.Collections.Generic;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Models;

namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Интерфейс данных для экспорта
    /// </summary>
    public interface IExportData : IBaseExportData
    {
        /// <summary>
        /// Конфигурация каналов
        /// </summary>
        IEnumerable<IChannelConfData> ChannelConf { get; }
        /// <summary>
        /// Данные каналов
        /// </summary>
        IEnumerable<IChannelData> Data { get; }
        /// <summary>
        /// Конфигурация данных
        /// </summary>
        IEnumerable<IChannelDataConfData> DataConf { get; }
        /// <summary>
        /// Конфигурация реле
        /// </summary>
        IEnumerable<IRelayConfData> RelayConf { get; }
        /// <summary>
        /// Данные реле
        /// </summary>
        IEnumerable<IRelayData> RelayData { get; }
        /// <summary>
        /// Данные групп каналов
        /// </summary>
        IChannelGroups ChannelGroups { get; }
    }
}
