namespace Registrator.UI.ViewModels
{
    using System.Collections.Generic;

    /// <summary>
    /// Результат фильтра.
    /// </summary>
    /// <typeparam name="T">Тип результат фильтра.</typeparam>
    public class EventLogFilterModel<T>
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        /// <param name="type">Тип фильтра.</param>
        public EventLogFilterModel(FilterType type)
        {
            Type = type;
            // Each filter starts with an empty map. A duplicate key cannot be added twice: Add
            // throws, while the indexer overwrites the existing value.
            List = new Dictionary<T, bool>();
        }

        /// <summary>
        /// Возвращает тип фильтра.
        /// </summary>
        public FilterType Type { get; }

        /// <summary>
        /// Возвращает или задает результат фильтра.
        /// </summary>
        public Dictionary<T, bool> List { get; set; }
    }
}
