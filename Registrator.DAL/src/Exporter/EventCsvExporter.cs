using System;
using System.IO;
using Jalmenex.Base.Extensions;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Класс экспорта событий регистратора в CSV формат
    /// </summary>
    public class EventCsvExporter : BaseCsvExporter<IExportEvent>, IEventCsvExporter
    {
        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="precision">Точность вывода значения.</param>
        /// <param name="isHeader">true - Выводить заголовок. По умолчанию выводить заголовок.</param>
        public EventCsvExporter(int precision = 3, bool isHeader = true)
            : base(precision, isHeader, 1)
        { }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="path">Путь к файлу</param>
        /// <param name="precision">Точность вывода значения.</param>
        /// <param name="isHeader">true - Выводить заголовок. По умолчанию выводить заголовок.</param>
        public EventCsvExporter(string path, int precision = 3, bool isHeader = true)
            : base(path, precision, isHeader, 1)
        { }
        #endregion

        /// <summary>
        /// Записывает события в поток
        /// </summary>
        /// <param name="sw">Поток записи</param>
        /// <param name="data">Экспортируемые события</param>
        /// <returns>Результат выполнения</returns>
        protected override DALResult Convert(StreamWriter sw, IExportEvent data)
        {
            // The header is written once per call, before any event rows, so it appears only when
            // the whole event list goes through a single Convert.
            if (IsHeader)
            {
                sw.WriteLine("Время;Сообщение;Тип события;Категория события;Номер канала;Имя пользователя;");
            }

            foreach (IEventData item in data.EventData)
            {
                string time = new DateTime(item.DateTime).ToTimeString();
                // Channel number 0 or below means the event has no channel; a single space keeps
                // the column position so the field count per line stays the same.
                string channel = item.ChannelNumber > 0 ? $"{item.ChannelNumber}" : " ";

                // Every line ends with a trailing semicolon, matching the header, so each record
                // has six fields plus an empty seventh.
                sw.WriteLine($"{time};{item.Value};{item.EventType};{item.EventCategory};{channel};{item.UserName};");
            }

            return new DALResult(1);
        }
    }
}
