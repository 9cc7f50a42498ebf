using System.Collections.Generic;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Данные для экспорта событий
    /// </summary>
    public class ExportEvent: IExportEvent
    {
        #region Свойства

        /// <summary>
        /// Проверка данных
        /// </summary>
        public bool IsValid => EventData != null;

        /// <summary>
        /// Данные
        /// </summary>
        public IEnumerable<IEventData> EventData { get; }

        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="eventData">Данные</param>
        public ExportEvent(IEnumerable<IEventData> eventData)
        {
            // A null list is accepted; IsValid then returns false, and callers are expected to
            // check it before exporting.
            EventData = eventData;
        }

        #endregion
    }
}
