/*
 * Reads a semicolon-separated event log from a StreamReader into an IImportEvent holding one
 * EventData per line. Parse can check and skip a header line, then reads lines to the end of the
 * stream. For each line it turns the time of day into ticks on the base date and the id, source
 * and type columns into numbers. Cancellation is checked before the header and before each line,
 * and each consumed line's length is passed to the base Report.
 */
using Jalmenex.Base;
using Jalmenex.Base.Extensions;
using Registrator.DAL.Db.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Registrator.DAL.Importer
{
    /// <summary>
    /// All constructors forward to BaseCsvImporter; the one taking only a progress, date and token
    /// always expects a header.
    /// </summary>
    public sealed class EventCsvImporter : BaseCsvImporter<IImportEvent>, IEventCsvImporter
    {
        public EventCsvImporter(bool isHeader = true) : base(isHeader) { }

        public EventCsvImporter(DateTime date, bool isHeader = true) : base(date, isHeader) { }

        public EventCsvImporter(IProgress<int> progress, bool isHeader = true) : base(progress, isHeader) { }

        public EventCsvImporter(IProgress<int> progress, DateTime date, CancellationToken token)
            : base(progress, date, true, token)
        {
        }

        public EventCsvImporter(IProgress<int> progress, DateTime date, bool isHeader = true) : base(progress, date, isHeader) { }

        public EventCsvImporter(IProgress<int> progress, DateTime date, bool isHeader, CancellationToken token) : base(progress, date, isHeader, token) { }
        /// <summary>
        /// Извлечение данных из файла Event_XXXXXXXXXX.csv
        /// </summary>
        /// <param name="streamReader"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"/>
        protected override Result<IImportEvent, DALError> Parse(StreamReader streamReader, CancellationToken token)
        {
            CultureInfo invariantCulture = CultureInfo.InvariantCulture;
            // Формат строки времени в excel-файле
            string toTime = "HH:mm:ss";

            List<IEventData> data = new List<IEventData>();

            // A cancelled token returns DALError.Cancel, and any events read so far are dropped.
            if (token.IsCancellationRequested)
                return new Result<IImportEvent, DALError>(DALError.Cancel, string.Empty);

            // The header must split into exactly seven fields; any other count returns
            // CsvReadIncorrectDataError before any data line is read.
            if (IsHeader && !streamReader.EndOfStream)
            {
                string headerLine = streamReader.ReadLine();
                var cells = headerLine.Split(';');
                if (!cells.Any())
                    return new Result<IImportEvent, DALError>(DALError.CsvReadIncorrectDataError, "Не корректные данные: отсутствуют заголовки");
                if (cells.Length != 7)
                    return new Result<IImportEvent, DALError>(DALError.CsvReadIncorrectDataError, "Не корректные данные: число колонок не соответствует 6");

#pragma warning disable S121 // Use curly braces to define the scope of your 'if', 'while', 'for', 'foreach', '#if' and '#region' code blocks
                Report(headerLine.Length);
#pragma warning restore S121 // Use curly braces to define the scope of your 'if', 'while', 'for', 'foreach', '#if' and '#region' code blocks

            }

            while (!streamReader.EndOfStream)
            {

                // Checked on every line, so a long file can stop between lines.
                if (token.IsCancellationRequested)
                    return new Result<IImportEvent, DALError>(DALError.Cancel, string.Empty);

                string line = streamReader.ReadLine();

                var cells = line.Split(';');
                if (!cells.Any())
                {
                    Report(line.Length);
                    continue;
                }
                // The time is parsed before the column count is checked, so a first field that is
                // not exactly HH:mm:ss throws FormatException instead of returning the column
                // error; e.g. "13:05:07" adds 47107 seconds to date.
                DateTime temp = DateTime.ParseExact(cells[0], toTime, invariantCulture);
                DateTime curTime = date.AddSeconds(temp.Hour * 3600 + temp.Minute * 60 + temp.Second);
                long dateTime = curTime.Ticks;

                if (cells.Length != 7)
                    return new Result<IImportEvent, DALError>(DALError.CsvReadIncorrectDataError, "Не корректные данные: число колонок не соответствует 6");

                // Fields are 0 time, 1 user, 2 event id, 3 source, 4 type and 5 description; the
                // seventh field is not read.
                string user = cells[1];

                string temp2 = cells[2];
                int eventId = 0;
                if (!string.IsNullOrWhiteSpace(temp2))
                {
                    eventId = int.Parse(temp2, invariantCulture);
                }
                temp2 = cells[3];
                int eventSource = 0;
                if (!string.IsNullOrWhiteSpace(temp2))
                {
                    eventSource = int.Parse(temp2, invariantCulture);
                }
                temp2 = cells[4];
                // Blank numeric fields stay 0, and byte.Parse throws for a type above 255.
                byte eventType = 0;
                if (!string.IsNullOrWhiteSpace(temp2))
                {
                    eventType = byte.Parse(temp2, invariantCulture);
                }
                string description = cells[5];

                // The CSV supplies no error code, so -1 fills that argument.
                var eventData = new EventData(eventId, eventSource, dateTime, user, eventType, -1, description);
                data.Add(eventData);

#pragma warning disable S121 // Use curly braces to define the scope of your 'if', 'while', 'for', 'foreach', '#if' and '#region' code blocks
                Report(line.Length);
#pragma warning restore S121 // Use curly braces to define the scope of your 'if', 'while', 'for', 'foreach', '#if' and '#region' code blocks
            }




            // The CSV carries no registrator info, so default is passed alongside the list.
            return new Result<IImportEvent, DALError>(new ImportEvent(default, data));
        }


    }
}
