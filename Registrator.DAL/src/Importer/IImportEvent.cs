using Registrator.DAL.Db.Models;
using System.Collections.Generic;

namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Интерфейс,представляющий данные из файла.
    /// </summary>
    public interface IImportEvent : IBaseRegistratorImportData
    {
        /// <summary>
        /// Коллекция событий.
        /// </summary>
        IEnumerable<IEventData> Data { get; }
    }
}
