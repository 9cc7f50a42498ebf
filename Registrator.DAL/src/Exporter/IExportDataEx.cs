using System.Collections.Generic;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Интерфейс данных для экспорта с дополнительными параметрами
    /// </summary>
    public interface IExportDataEx : IExportData
    {
        /// <summary>
        /// Данные событий
        /// </summary>
        IEnumerable<IEventData> EventData { get; }
    }
}
