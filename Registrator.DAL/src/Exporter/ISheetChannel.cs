using Registrator.DAL.Db.Models;
using System.Collections.Generic;

namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Интерфейс данных канала для записи
    /// </summary>
    public interface ISheetChannel
    {
        /// <summary>
        /// Данные канала
        /// </summary>
        IEnumerable<IChannelData> ChannelData { get; }
        /// <summary>
        /// Конфигурация канала
        /// </summary>
        IChannelConfData ChannelConf { get; }
        /// <summary>
        /// Конфигурация данных канала
        /// </summary>
        IEnumerator<IChannelDataConfData> DataConf { get; }
        /// <summary>
        /// Идентификация корректности данных
        /// </summary>
        /// <returns></returns>
        bool IsValid();
    }
}
