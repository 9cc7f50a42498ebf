/*
 * Reads an Excel workbook into one result that holds channel readings, channel configuration and
 * event records, and turns any exception into an ExcelReadError result. The path overloads call
 * the base DefineDate with the path, open the file and hand the stream on, and every entry point
 * ends in Parse. Parse walks the sheets in workbook order. The first sheet gives the registrator
 * info, the middle sheets are channel sheets, and the last sheet is the event log. The base Type
 * picks the streaming or the DOM reader, and the base hiddenInfo sets how many header rows the
 * event readers skip.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Jalmenex.Base;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Both constructors only forward their arguments to the base, which holds the parse mode read
    /// later through Type.
    /// </summary>
    public sealed class ExcelImporterEx : DataExcelImporter, IExcelImporterEx
    {
        public ExcelImporterEx(ParseType type = ParseType.SAX)
            : base(type)
        { }
        public ExcelImporterEx(DateTime date, ParseType type = ParseType.SAX)
            : base(date, type)
        { }

        /// <summary>
        /// DefineDate gets the path exactly as passed, before any extension is added. A path with
        /// no extension gets .xlsx appended, so "log" opens "log.xlsx". FileShare.ReadWrite lets
        /// the file open while another handle has it open for writing. A missing file, like any
        /// other exception, comes back as an ExcelReadError carrying the exception message.
        /// </summary>
        public Result<IImportDataEx, DALError> Read(string path)
        {
            try
            {
                DefineDate(path);
                using (FileStream stream = File.Open(Path.HasExtension(path) ? path : $"{path}.xlsx", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return Read(stream);
                }
            }
            catch (Exception ex)
            {
                return new Result<IImportDataEx, DALError>(DALError.ExcelReadError, ex.Message);
            }
        }
        /// <summary>
        /// Parses every sheet kind through Parse(stream), which passes ImportType.all.
        /// </summary>
        public Result<IImportDataEx, DALError> Read(Stream stream)
        {
            try
            {
                return Parse(stream);
            }
            catch (Exception ex)
            {
                return new Result<IImportDataEx, DALError>(DALError.ExcelReadError, ex.Message);
            }
        }
        /// <summary>
        /// Works like Read(string) but forwards importType, so only the sheet kinds whose flags are
        /// set are parsed.
        /// </summary>
        public Result<IImportDataEx, DALError> Read(string path, ImportType importType)
        {
            try
            {
                DefineDate(path);
                if (!Path.HasExtension(path))
                    path = $"{path}.xlsx";
                using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return Read(stream, importType);
                }
            }
            catch (Exception ex)
            {
                return new Result<IImportDataEx, DALError>(DALError.ExcelReadError, ex.Message);
            }
        }
        public Result<IImportDataEx, DALError> Read(Stream stream, ImportType importType)
        {
            // A null stream is rejected here with an empty message, before SpreadsheetDocument is
            // involved.
            if (stream == null)
                return new Result<IImportDataEx, DALError>(DALError.ExcelReadError, string.Empty);
            try
            {
                return Parse(stream, importType);
            }
            catch (Exception ex)
            {
                return new Result<IImportDataEx, DALError>(DALError.ExcelReadError, ex.Message);
            }
        }

        Result<IImportDataEx, DALError> Parse(Stream stream)
        {
            return Parse(stream, ImportType.all);
        }
        /// <summary>
        /// Accumulates channel data, configuration and events into three lists shared across all
        /// sheets. Exceptions thrown by the sheet readers, such as a bad number or time, are not
        /// caught here and reach the catch in the calling Read.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        Result<IImportDataEx, DALError> Parse(Stream stream, ImportType importType)
        {
            // The package is opened read-only (the false argument).
            WorkbookPart workbookPart = SpreadsheetDocument.Open(stream, false).WorkbookPart;

            bool firstSheet = true;
            IRegistratorInfo registratorInfo = null;

            List<IChannelData> revDataList = new List<IChannelData>();
            List<IChannelDataConfData> dataConfList = new List<IChannelDataConfData>();
            List<IEventData> eventList = new List<IEventData>();

            var sheets = workbookPart.Workbook.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.Sheets>();

            // sheetNum only advances for sheets after the first, so when a sheet is handled it
            // equals that sheet's zero-based position. With 5 sheets, the last one is handled with
            // sheetNum 4, which equals sheetCount - 1.
            int sheetNum = 1;
            // The loop runs over the workbook's sheet list in order, and each sheet's worksheet
            // part is looked up by its relationship id.
            int sheetCount = sheets.Elements<DocumentFormat.OpenXml.Spreadsheet.Sheet>().Count();
            foreach (DocumentFormat.OpenXml.Spreadsheet.Sheet sheet in sheets.Elements<DocumentFormat.OpenXml.Spreadsheet.Sheet>())
            {
                WorksheetPart worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                if (firstSheet)
                {
                    registratorInfo = ParseFirstSheet(worksheetPart);
                    firstSheet = false;
                }
                else
                {
                    // A null registrator info stops the import when the second sheet is reached. A
                    // workbook with a single sheet never reaches this check.
                    if (registratorInfo == null)
                        return new Result<IImportDataEx, DALError>(DALError.ExcelParseError, "Не корректный первый лист данных");
                    // The last worksheet is the event log: it is read only when the event flag is
                    // set, and never as a channel sheet.
                    if (sheetNum == sheetCount - 1 && (importType & ImportType.@event) == ImportType.@event)
                    {
                        if (Type == ParseType.SAX)
                            ParseSAX(worksheetPart, eventList);
                        else
                            ParseDOM(worksheetPart, eventList);
                    }
                    else if ((importType & ImportType.data) == ImportType.data && sheetNum != sheetCount - 1)
                    {
                        // The channel number is the text after the last dot of the sheet name, so
                        // "X.3" gives channel 3. A name with no dot is parsed whole, because
                        // LastIndexOf returns -1. A non-numeric value, or one above 255, makes
                        // byte.Parse throw.
                        var sheetName = sheet.Name.Value;
                        var indexOfT = sheetName.LastIndexOf('.');
                        sheetName = sheetName.Substring(indexOfT + 1, sheetName.Length - indexOfT - 1);
                        var channel = byte.Parse(sheetName);
                        if (Type == ParseType.SAX)
                            ParseSAX(channel, worksheetPart, revDataList, dataConfList);
                        else
                            ParseDOM(channel, worksheetPart, revDataList, dataConfList);
                    }
                    // The counter advances for sheets that were skipped as well, so the last-sheet
                    // test stays aligned.
                    sheetNum++;
                }
            }
            // The events are wrapped with the same registrator info as the channel data. No relay
            // data is produced here, so RelayData stays null.
            return new Result<IImportDataEx, DALError>(new ImportDataEx(new ImportData(registratorInfo, revDataList, dataConfList), new ImportEvent(registratorInfo, eventList)));
        }

        /// <summary>
        /// Loads the whole event sheet as a tree and reads each data row by cell position: time,
        /// source, two addresses, event code and text.
        /// </summary>
        void ParseDOM(WorksheetPart worksheetPart, List<IEventData> data)
        {
            var rows = worksheetPart.Worksheet.Elements<DocumentFormat.OpenXml.Spreadsheet.SheetData>().First().Elements<DocumentFormat.OpenXml.Spreadsheet.Row>();
            // A sheet with fewer than two rows adds no events.
            if (rows.Count() < 2)
                return;
            var ci = System.Globalization.CultureInfo.InvariantCulture;
            var format = @"HH:mm:ss";

            // Without hidden info only the first row is skipped. With it, hhhh counts rows 1, 2
            // and 3, and all three are skipped.
            bool first = true;
            int hhhh = 0;
            foreach (var row in rows)
            {
                if (hiddenInfo == null)
                {
                    if (!first) { } else { first = false; continue; }
                }
                else
                {
                    if (first) { hhhh++; if (hhhh < 3) continue; else { first = false; continue; } }
                }

                // Cells are taken by their order in the row's element list, not by their cell
                // reference.
                var cells = row.Elements<DocumentFormat.OpenXml.Spreadsheet.Cell>();

                // ReSharper disable once PossibleNullReferenceException
                var text = cells.ElementAt(0).CellValue.Text;
                // Only the eight characters after a "T" are kept, so "1899-12-31T08:15:30" becomes
                // "08:15:30". Fewer than eight characters after the T makes Substring throw.
                var t = text.IndexOf("T");
                if (t > -1)
                {
                    text = text.Substring(t + 1, 8);
                }
                var date = DateTime.ParseExact(text, format, ci);
                // Only the time of day is used, as seconds added to the base date: 08:15:30 gives
                // 3600*8 + 60*15 + 30 = 29730 seconds.
                var dt = this.date.AddSeconds(3600 * date.Hour + 60 * date.Minute + date.Second);
                long ticks = dt.Ticks;

                string who = "";
                int addr1 = 0; int addr2 = 0;
                byte eventC = 0; int param = 0;
                string str = "";
                // ReSharper disable once PossibleNullReferenceException
                text = cells.ElementAtOrDefault(1)?.CellValue?.Text;
                // A missing cell or an empty value leaves the default: an empty string, 0 or 0.
                if (!string.IsNullOrWhiteSpace(text))
                {
                    who = text;
                }
                // ReSharper disable once PossibleNullReferenceException
                text = cells.ElementAtOrDefault(2)?.CellValue?.Text;
                if (!(text == null))
                {
                    var str_addr1 = text;
                    if (!string.IsNullOrWhiteSpace(str_addr1))
                    {
                        // Unlike the SAX reader, the numbers here are parsed with the current
                        // culture and without replacing commas.
                        addr1 = int.Parse(str_addr1);
                    }
                }
                // ReSharper disable once PossibleNullReferenceException
                text = cells.ElementAtOrDefault(3)?.CellValue?.Text;
                if (!(text == null))
                {
                    var str_addr2 = text;
                    if (!string.IsNullOrWhiteSpace(str_addr2))
                    {
                        addr2 = int.Parse(str_addr2);
                    }
                }
                // ReSharper disable once PossibleNullReferenceException
                text = cells.ElementAtOrDefault(4)?.CellValue?.Text;
                if (!(text == null))
                {
                    var str_eventC = text;
                    if (!string.IsNullOrWhiteSpace(str_eventC))
                    {
                        eventC = byte.Parse(str_eventC);
                    }
                }
                // ReSharper disable once PossibleNullReferenceException
                text = cells.ElementAtOrDefault(5)?.CellValue?.Text;
                if (!(text == null))
                {
                    var str1 = text;
                    if (!string.IsNullOrWhiteSpace(str1))
                    {
                        str = str1;
                    }
                }

                // The parameter is not read from the sheet, so 0 is stored. The SAX reader stores
                // -1 instead.
                EventData ev = new EventData(addr1, addr2, ticks, who, eventC, param, str);
                data.Add(ev);
            }
        }
        /// <summary>
        /// Streams through the event sheet cell by cell without loading the whole tree. Rows are
        /// not tracked: cells are counted across the whole sheet, so the fields stay aligned only
        /// while each header row and each event row contributes the expected number of cell
        /// elements.
        /// </summary>
        void ParseSAX(WorksheetPart worksheetPart, List<IEventData> data)
        {
            OpenXmlReader reader = OpenXmlReader.Create(worksheetPart);

            var ci = System.Globalization.CultureInfo.InvariantCulture;
            var format = @"HH:mm:ss";

            int num = 0; int cellClusterNum = 0;
            long ticks = 0;
            int addr1 = 0; int addr2 = 0;
            string who = "";
            byte eventC = 0; string str = "";

            while (reader.Read())
            {
                if (reader.ElementType == typeof(DocumentFormat.OpenXml.Spreadsheet.Cell) && reader.IsStartElement)
                {
                    // A cell with no value is read as an empty string.
                    var text = ((DocumentFormat.OpenXml.Spreadsheet.Cell)reader.LoadCurrentElement()).CellValue?.Text ?? string.Empty;

                    // Header cells are skipped in groups, each cell counting as two positions. The
                    // first two groups end after 10 positions and the third after 12, so with hidden
                    // info 32 positions are skipped, and without it only 10.
                    if (cellClusterNum < (hiddenInfo == null ? 1 : 3))
                    {
                        num += 2;
                        // In the hidden-info case, the first two groups close after 5 cells and
                        // the third after 6, so 16 cells are skipped in all.
                        if (cellClusterNum < 2 && num > 9 || cellClusterNum == 2 && num > 11)
                        {
                            num = 0;
                            cellClusterNum++;
                        }
                        continue;
                    }

                    // Each event row is read as 6 cells, each counting as two positions, so the
                    // fields fall on the even positions 0 through 10.
                    switch (num)
                    {
                        case 0:
                            var t = text.IndexOf("T");
                            if (t > -1)
                            {
                                text = text.Substring(t + 1, 8);
                            }
                            // An empty or differently formatted time cell makes ParseExact throw,
                            // which ends the whole import with an error.
                            var date = DateTime.ParseExact(text, format, ci);
                            var dt = this.date.AddSeconds(3600 * date.Hour + 60 * date.Minute + date.Second);
                            ticks = dt.Ticks;
                            break;
                        case 2:
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                who = text;
                            }
                            break;
                        case 4:
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                // Commas become dots and the invariant culture is used, so these
                                // numbers parse the same way on any system locale.
                                addr1 = int.Parse(text.Replace(",", "."), ci);
                            }
                            break;
                        case 6:
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                addr2 = int.Parse(text.Replace(",", "."), ci);
                            }
                            break;
                        case 8:
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                eventC = byte.Parse(text.Replace(",", "."), ci);
                            }
                            break;
                        case 10:
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                str = text;
                            }
                            break;
                    }
                    num += 2;
                    // The event is stored once its sixth cell is read, and then the fields are
                    // reset so that nothing carries over to the next row.
                    if (num > 11)
                    {
                        num = 0;
                        // The parameter is not read from the sheet and is stored as -1.
                        EventData ev = new EventData(addr1, addr2, ticks, who, eventC, -1, str);
                        data.Add(ev);

                        ticks = 0;
                        addr1 = 0; addr2 = 0;
                        who = "";
                        eventC = 0; str = "";
                    }
                }
            }
        }
    }
}
