using System.Collections.Generic;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Интерфейс данных событий для экспорта
    /// </summary>
    public interface IExportEvent : IBaseExportData
    {
        /// <summary>
        /// Данные событий
        /// </summary>
        IEnumerable<IEventData> EventData { get; }
    }
}
