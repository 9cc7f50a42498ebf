using Registrator.DAL.Db.Models;
using System.Collections.Generic;

namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Интерфейс,представляющий данные из файла.
    /// </summary>
    public interface IImportData : IBaseRegistratorImportData
    {
        /// <summary>
        /// Коллекция данных регистратора.
        /// </summary>
        IEnumerable<IChannelData> Data { get; }
        
        /// <summary>
        /// Коллекция данных конфигурации каналов.
        /// </summary>
        IEnumerable<IChannelDataConfData> DataConf { get; }
        
        /// <summary>
        /// Коллекция данных реле.
        /// </summary>
        [System.Obsolete("Do not use!")]
        IEnumerable<IRelayData> RelayData { get; }
    }
}
