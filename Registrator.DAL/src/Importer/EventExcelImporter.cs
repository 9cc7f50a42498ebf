/*
 * Reads a spreadsheet package of registrator events into an IImportEvent. Parse treats the first
 * worksheet as registrator info through the base ParseFirstSheet and every later worksheet as
 * event rows, read by ParseDOM or ParseSAX according to the base Type. Both readers fill one
 * shared list with an EventData per row, converting the time-of-day cell to ticks on the base date
 * and leaving empty cells at 0 or an empty string. How many leading rows are skipped depends on
 * whether the base hiddenInfo is set.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Jalmenex.Base;
using Registrator.DAL.Db.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Registrator.DAL.Importer
{
    public sealed class EventExcelImporter : BaseExcelImporter<IImportEvent>, IEventExcelImporter
    {
        /// <summary>
        /// Both constructors only forward to BaseExcelImporter; SAX is the default parsing mode.
        /// </summary>
        public EventExcelImporter(ParseType type = ParseType.SAX) : base(type) { }

        public EventExcelImporter(DateTime date, ParseType type = ParseType.SAX) : base(date, type) { }

        /// <summary>
        /// Извлечение данных из файла Excel eventXXXXXXXXXX.rg3
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"/>
        protected override Result<IImportEvent, DALError> Parse(Stream stream)
        {
            // Opened read-only; sheet names are not used here, so events from all later sheets go
            // into one list with no sheet tag.
            WorkbookPart workbookPart = SpreadsheetDocument.Open(stream, false).WorkbookPart;
            bool isFirst = true;

            IRegistratorInfo regInfo = null;
            List<IEventData> data = new List<IEventData>();

            // Every worksheet part after the first is event data, taken in WorksheetParts order.
            foreach (WorksheetPart worksheetPart in workbookPart.WorksheetParts)
            {
                if (isFirst)
                {
                    regInfo = ParseFirstSheet(worksheetPart);
                    isFirst = false;
                    continue;
                }

                // regInfo is fixed after the first sheet, so a null info result ends the import
                // with ExcelParseError at the first event sheet.
                if (regInfo == null)
                    return new Result<IImportEvent, DALError>(DALError.ExcelParseError, "Не корректный первый лист данных");


                if (Type == ParseType.SAX)
                    ParseSAX(worksheetPart, data);
                else
                    ParseDOM(worksheetPart, data);
            }

            // With only the info sheet, the result carries an empty event list.
            return new Result<IImportEvent, DALError>(new ImportEvent(regInfo, data));
        }

        /// <summary>
        /// Парсинг в режиме DOM
        /// </summary>
        /// <param name="worksheetPart"></param>
        /// <param name="data"></param>
        private void ParseDOM(WorksheetPart worksheetPart, List<IEventData> data)
        {
            // Fewer than two rows leaves data unchanged.
            var rows = worksheetPart.Worksheet.Elements<SheetData>().First().Elements<Row>();

            if (rows.Count() < 2)
                return;

            CultureInfo invariantCulture = CultureInfo.InvariantCulture;


            string toTime = "HH:mm:ss";

            // Same header skip as the channel reader: one row without hiddenInfo, three with it.
            bool isFirst = true;
            int count = 0;
            foreach (Row item in rows)
            {
                if (hiddenInfo == null)
                {
                    if (isFirst)
                    {
                        isFirst = false;
                        continue;
                    }
                }
                else
                {
                    if (isFirst)
                    {
                        count++;
                        if (count <= 2)
                            continue;
                        else
                        {
                            isFirst = false;
                            continue;
                        }
                    }
                }

                // Cells are taken by position: 0 time, 1 user, 2 event id, 3 source, 4 type, 5
                // error code, 6 description.
                var columns = item.Elements<Cell>();
                // Time
                string dttm = columns.ElementAt(0).CellValue.Text;
                // Text containing 'T' keeps the 8 characters after it, e.g. "...T14:00:05" gives
                // "14:00:05", which adds 50405 seconds to date.
                int sPt = dttm.IndexOf("T");
                if (sPt > -1)
                {
                    dttm = dttm.Substring(sPt + 1, 8);
                }
                DateTime temp = DateTime.ParseExact(dttm, toTime, invariantCulture);
                DateTime curTime = date.AddSeconds(temp.Hour * 3600 + temp.Minute * 60 + temp.Second);
                long dateTime = curTime.Ticks;

                // Defaults used when a cell has no value or only whitespace.
                string user = "";
                int eventSource = 0;
                int eventId = 0;
                byte eventType = 0;
                int errorCode = 0;
                string description = "";

                // User
                var cVal = columns.ElementAt(1).CellValue;
                if (cVal != null && !string.IsNullOrWhiteSpace(cVal.Text))
                {
                    user = (cVal.Text);
                }
                // EventId
                cVal = columns.ElementAt(2).CellValue;
                if (cVal != null)
                {
                    string val = (cVal.Text);
                    if (!string.IsNullOrWhiteSpace(val))
                    {
                        // These integer parses use the current culture, while the SAX reader
                        // passes the invariant one; byte.Parse for the type throws above 255.
                        eventId = int.Parse(val);
                    }
                }
                // EventSource
                cVal = columns.ElementAt(3).CellValue;
                if (cVal != null)
                {
                    string val = (cVal.Text);
                    if (!string.IsNullOrWhiteSpace(val))
                    {
                        eventSource = int.Parse(val);
                    }
                }
                // EventType
                cVal = columns.ElementAt(4).CellValue;
                if (cVal != null)
                {
                    string val = (cVal.Text);
                    if (!string.IsNullOrWhiteSpace(val))
                    {
                        eventType = byte.Parse(val);
                    }
                }
                // ErrorCode
                cVal = columns.ElementAt(5).CellValue;
                if (cVal != null)
                {
                    string val = (cVal.Text);
                    if (!string.IsNullOrWhiteSpace(val))
                    {
                        errorCode = int.Parse(val);
                    }
                }
                // Description
                cVal = columns.ElementAt(6).CellValue;
                if (cVal != null && !string.IsNullOrWhiteSpace(cVal.Text))
                {
                    description = (cVal.Text);
                }

                // Every row after the header produces one event as long as its time parses, even
                // if all its other cells were blank.
                var eventData = new EventData(eventId, eventSource, dateTime, user, eventType, errorCode, description);
                data.Add(eventData);
            }
        }

        /// <summary>
        /// Парсинг в режиме SAX (Потоковый SAX анализ документа)
        /// </summary>
        /// <param name="worksheetPart"></param>
        /// <param name="data"></param>
        private void ParseSAX(WorksheetPart worksheetPart, List<IEventData> data)
        {
            // Streams the sheet; i counts CellValue reads within a row and count counts the rows
            // finished.
            OpenXmlReader reader = OpenXmlReader.Create(worksheetPart);

            CultureInfo invariantCulture = CultureInfo.InvariantCulture;

            string toTime = "HH:mm:ss";

            int i = 0, count = 0;
            // These fields live across reads until a row completes, then are reset.
            long dateTime = 0;
            int eventSource = 0;
            int eventId = 0;
            string user = "";
            byte eventType = 0;
            int errorCode = 0;
            string description = "";
            while (reader.Read())
            {
                if (reader.ElementType == typeof(CellValue))
                {
                    var text = reader.GetText();
                    // Header rows are one without hiddenInfo and three with it; the first two
                    // header rows are taken as ten reads and the third as fourteen.
                    if (count < (hiddenInfo == null ? 1 : 3))
                    {
                        i++;
                        if ((count < 2 && i > 9) || (count == 2 && i > 13))
                        {
                            i = 0;
                            count++;
                        }
                    }
                    else
                    {
                        // Data rows span fourteen reads, with fields at the even positions 0 to
                        // 12; odd positions are skipped.
                        switch (i)
                        {
                            case 0: // Time
                                int sPt = text.IndexOf("T");
                                if (sPt > -1)
                                {
                                    text = text.Substring(sPt + 1, 8);
                                }
                                DateTime temp = DateTime.ParseExact(text, toTime, invariantCulture);
                                DateTime curTime = date.AddSeconds(temp.Hour * 3600 + temp.Minute * 60 + temp.Second);
                                dateTime = curTime.Ticks;
                                break;
                            case 2: // User
                                if (!string.IsNullOrWhiteSpace(text))
                                {
                                    user = text;
                                }
                                break;
                            case 4: // EventId
                                if (!string.IsNullOrWhiteSpace(text))
                                {
                                    // Commas are turned into '.' before the invariant-culture
                                    // parse, as in the channel reader.
                                    eventId = int.Parse(text.Replace(",", "."), invariantCulture);
                                }
                                break;
                            case 6: // EventSource
                                if (!string.IsNullOrWhiteSpace(text))
                                {
                                    eventSource = int.Parse(text.Replace(",", "."), invariantCulture);
                                }
                                break;
                            case 8: // EventType
                                if (!string.IsNullOrWhiteSpace(text))
                                {
                                    eventType = byte.Parse(text.Replace(",", "."), invariantCulture);
                                }
                                break;
                            case 10: // ErrorCode
                                if (!string.IsNullOrWhiteSpace(text))
                                {
                                    errorCode = int.Parse(text.Replace(",", "."), invariantCulture);
                                }
                                break;
                            case 12: // Description
                                if (!string.IsNullOrWhiteSpace(text))
                                {
                                    description = text;
                                }
                                break;
                        }
                        i++;
                        // After the fourteenth read the event is stored and every field reset, so
                        // a blank cell in the next row yields the default instead of this row's
                        // value.
                        if (i > 13)
                        {
                            i = 0;
                            var eventData = new EventData(eventId, eventSource, dateTime, user, eventType, errorCode, description);
                            data.Add(eventData);
                            dateTime = 0;
                            eventSource = 0;
                            eventId = 0;
                            user = "";
                            eventType = 0;
                            errorCode = 0;
                            description = "";
                        }
                    }
                }
            }
        }
    }
}
