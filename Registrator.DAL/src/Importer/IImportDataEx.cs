using Registrator.DAL.Db.Models;
using System.Collections.Generic;

namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Интерфейс,представляющий данные из файла.
    /// </summary>
    public interface IImportDataEx : IImportData
    {
        /// <summary>
        /// Коллекция событий.
        /// </summary>
        IEnumerable<IEventData> Events { get; } 
    }
}
