/*
 * Reads a spreadsheet package of recorded channel measurements into an IImportData result. Parse
 * takes the first worksheet as registrator info through the base ParseFirstSheet, then treats
 * every later worksheet as one channel, whose number is the text after the last '.' in the sheet
 * name. ParseDOM or ParseSAX reads each channel sheet, chosen by the base Type, and both append to
 * shared lists. They add one ChannelData per row, plus a ChannelDataConfData only where the alarm
 * settings first appear or change. Row times are time-of-day values added to the base date, and
 * how many leading rows are skipped depends on whether the base hiddenInfo is set.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Jalmenex.Base;
using Jalmenex.Base.Extensions;
using Registrator.DAL.Db.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Registrator.DAL.Importer
{
    public class DataExcelImporter : BaseExcelImporter<IImportData>, IDataExcelImporter
    {
        /// <summary>
        /// Both constructors only forward to BaseExcelImporter; SAX is the default parsing mode.
        /// </summary>
        public DataExcelImporter(ParseType type = ParseType.SAX) : base(type) { }

        public DataExcelImporter(DateTime date, ParseType type = ParseType.SAX) : base(date, type) { }

        /// <summary>
        /// Извлечение данных из файла Excel dataXXXXXXXXXX.rg3
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"/>
        protected override Result<IImportData, DALError> Parse(Stream stream)
        {
            // The package is opened read-only, and only its workbook part is kept for the loop
            // below.
            WorkbookPart workbookPart = SpreadsheetDocument.Open(stream, false).WorkbookPart;
            // isFirst marks the first worksheet part, which holds registrator info instead of
            // channel rows.
            bool isFirst = true;

            IRegistratorInfo regInfo = null;
            List<IChannelData> data = new List<IChannelData>();
            List<IChannelDataConfData> dataConf = new List<IChannelDataConfData>();

            // Sheets holds the sheet names; i starts at 1 so the first channel sheet is paired
            // with the second Sheet entry, the first entry being the info sheet.
            var sheets = workbookPart.Workbook.GetFirstChild<Sheets>();
            int i = 1;

            foreach (WorksheetPart worksheetPart in workbookPart.WorksheetParts)
            {
                if (isFirst)
                {
                    regInfo = ParseFirstSheet(worksheetPart);
                    isFirst = false;
                    continue;
                }

                // regInfo never changes after the first sheet, so a null result from
                // ParseFirstSheet stops the import with ExcelParseError at the first channel
                // sheet, before any channel rows are read.
                if (regInfo == null)
                    return new Result<IImportData, DALError>(DALError.ExcelParseError, "Не корректный первый лист данных");

                string channelName = (sheets.ElementAt(i) as Sheet).Name.Value;

                // Keeps the text after the last '.', e.g. a sheet named "Ch.12" gives "12"; with
                // no '.', LastIndexOf returns -1 and the whole name is kept.
                int sPt = channelName.LastIndexOf('.');
                channelName = channelName.Substring(sPt + 1, channelName.Length - sPt - 1);

                // byte.Parse throws on a non-numeric suffix or one above 255, which ends Parse
                // with an exception instead of an error result.
                byte channelId = byte.Parse(channelName);

                // Both parsers append to the same data and dataConf lists, so all channels end up
                // in one flat list each, in sheet order.
                if (Type == ParseType.SAX)
                    ParseSAX(channelId, worksheetPart, data, dataConf);
                else
                    ParseDOM(channelId, worksheetPart, data, dataConf);

                i++;
            }

            // A workbook holding only the first sheet also returns here, with empty lists.
            return new Result<IImportData, DALError>(new ImportData(regInfo, data, dataConf, null));
        }

        /// <summary>
        /// Парсинг в режиме DOM
        /// </summary>
        /// <param name="channelId"></param>
        /// <param name="worksheetPart"></param>
        /// <param name="data"></param>
        /// <param name="dataConf"></param>
        protected internal void ParseDOM(byte channelId, WorksheetPart worksheetPart, List<IChannelData> data, List<IChannelDataConfData> dataConf)
        {
            // Reads the rows of the first SheetData; with fewer than two rows there is no data row
            // after the header and nothing is added.
            var rows = worksheetPart.Worksheet.Elements<SheetData>().First().Elements<Row>();

            if (rows.Count() < 2)
                return;

            CultureInfo invariantCulture = CultureInfo.InvariantCulture;

           
            string toTime = "HH:mm:ss";

            ChannelDataConfData cdcd = null;

            // isFirst and count skip the leading rows: one row without hiddenInfo, three with it
            // (count 1 and 2 continue, count 3 clears isFirst and also continues).
            bool isFirst = true;
            int count = 0;
            foreach (Row item in rows)
            {
                if (hiddenInfo == null)
                {
                    if (isFirst) {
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

                // A fresh LineCell per row, so a blank cell leaves its field at 0 and the alarm
                // flags at 0.
                LineCell lineCell = new LineCell();

                // Cells are taken by position: 0 time, 1 value, 2 minimum alarm, 3 maximum alarm,
                // 4 error code.
                var columns = item.Elements<Cell>();
                // Time
                string dttm = columns.ElementAt(0).CellValue.Text;
                // A stored date-time such as "1899-12-31T08:15:30" is cut to the 8 characters
                // after 'T', "08:15:30"; text without 'T' is parsed as it is and must match
                // HH:mm:ss exactly.
                int sPt = dttm.IndexOf("T");
                if (sPt > -1)
                {
                    dttm = dttm.Substring(sPt + 1, 8);
                }
                DateTime temp = DateTime.ParseExact(dttm, toTime, invariantCulture);
                // Only the time of day is used: 08:15:30 becomes 29730 seconds added to the base
                // date, so all rows of a sheet fall on that one date.
                DateTime curTime = date.AddSeconds(temp.Hour * 3600 + temp.Minute * 60 + temp.Second);
                long dateTime = curTime.Ticks;
                // Value
                var cVal = columns.ElementAt(1).CellValue;
                if (cVal != null && !string.IsNullOrWhiteSpace(cVal.Text))
                {
                    // The value text is parsed with the invariant culture as it stands, so it must
                    // use '.' as the decimal separator.
                    lineCell.value = double.Parse(cVal.Text, invariantCulture);
                }
                // MinAlarm
                cVal = columns.ElementAt(2).CellValue;
                if (cVal != null)
                {
                    string val = (cVal.Text);
                    if (!string.IsNullOrWhiteSpace(val))
                    {
                        lineCell.minAlarm = double.Parse(val.Replace(",", "."), invariantCulture);
                        // enableAlarmWarning is a bit set: 2 when a minimum is present, 1 when a
                        // maximum is present, 3 for both; the minimum is read first, so a plain
                        // assignment followed by OR builds the pair.
                        lineCell.enableAlarmWarning = 2;
                    }
                }
                // MaxAlarm
                cVal = columns.ElementAt(3).CellValue;
                if (cVal != null)
                {
                    string val = (cVal.Text);
                    if (!string.IsNullOrWhiteSpace(val))
                    {
                        lineCell.maxAlarm = double.Parse(val.Replace(",", "."), invariantCulture);
                        lineCell.enableAlarmWarning |= 1;
                    }
                }
                // ErrorCode
                cVal = columns.ElementAt(4).CellValue;
                if (cVal != null)
                {
                    string val = (cVal.Text);
                    if (!string.IsNullOrWhiteSpace(val))
                    {
                        // short.Parse here uses the current culture.
                        lineCell.errorCode = short.Parse(val);
                    }
                }
                var channelData = new ChannelData
                {
                    ChannelId = channelId,
                    DateTime = dateTime,
                    Value = lineCell.value,
                    ErrorCode = lineCell.errorCode
                };

                // Every data row adds one ChannelData, whether or not any of its cells held a
                // value.
                data.Add(channelData);

                // cdcd is local to this call, so each channel sheet opens with a config record at
                // its first row. After that, a record is added only when min, max (compared by
                // IsEqual with tolerance 1e-7) or the flag set differ from the last record added,
                // giving change points stamped with that row's time.
                if (cdcd == null || !cdcd.AlarmMinLevel.IsEqual(lineCell.minAlarm, 1e-7) ||
                    !cdcd.AlarmMaxLevel.IsEqual(lineCell.maxAlarm, 1e-7) ||
                    cdcd.EnableAlarmWarning != lineCell.enableAlarmWarning)
                {
                    cdcd = new ChannelDataConfData
                    {
                        ChannelId = channelId,
                        DateTime = dateTime,
                        AlarmMinLevel = lineCell.minAlarm,
                        AlarmMaxLevel = lineCell.maxAlarm,
                        EnableAlarmWarning = (byte)lineCell.enableAlarmWarning
                    };

                    dataConf.Add(cdcd);
                }
            }
        }

        /// <summary>
        /// Парсинг в режиме SAX (Потоковый SAX анализ документа)
        /// </summary>
        /// <param name="channelId"></param>
        /// <param name="worksheetPart"></param>
        /// <param name="data"></param>
        /// <param name="dataConf"></param>
        protected internal void ParseSAX(byte channelId, WorksheetPart worksheetPart, List<IChannelData> data, List<IChannelDataConfData> dataConf)
        {
            // Streams the worksheet with OpenXmlReader instead of loading the row tree; each
            // CellValue the reader reports moves the counter i by one.
            OpenXmlReader reader = OpenXmlReader.Create(worksheetPart);

            CultureInfo invariantCulture = CultureInfo.InvariantCulture;

            string toTime = "HH:mm:ss";

            ChannelDataConfData cdcd = null;
            // i is the position within the current row's ten CellValue reads; count is the number
            // of rows finished, header rows included.
            int i = 0, count = 0;
            LineCell lineCell = new LineCell();
            while (reader.Read())
            {
                if (reader.ElementType == typeof(CellValue))
                {
                    var text = reader.GetText();
                    // Header rows are one without hiddenInfo and three with it; each is taken as
                    // ten reads and skipped without looking at its text.
                    if (count < (hiddenInfo == null ? 1 : 3)){
                        i++;
                        if (i > 9)
                        {
                            i = 0;
                            count++;
                        }
                    }
                    else
                    {
                        // Fields sit at the even positions 0, 2, 4, 6 and 8 (time, value, min,
                        // max, error code); odd positions fall through the switch.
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
                                lineCell.dateTime = curTime.Ticks;
                                break;
                            case 2: // Value
                                if (!string.IsNullOrWhiteSpace(text))
                                {
                                    // Unlike ParseDOM, the value has ',' replaced by '.' before
                                    // invariant parsing, so "12,5" reads as 12.5.
                                    lineCell.value = double.Parse(text.Replace(",", "."), invariantCulture);
                                }
                                break;
                            case 4: // AlarmMin
                                if (!string.IsNullOrWhiteSpace(text))
                                {
                                    lineCell.minAlarm = double.Parse(text.Replace(",", "."), invariantCulture);
                                    lineCell.enableAlarmWarning = 2;
                                }
                                break;
                            case 6: // AlarmMax
                                if (!string.IsNullOrWhiteSpace(text))
                                {
                                    lineCell.maxAlarm = double.Parse(text.Replace(",", "."), invariantCulture);
                                    lineCell.enableAlarmWarning |= 1;
                                }
                                break;
                            case 8: // ErrorCode
                                if (!string.IsNullOrWhiteSpace(text))
                                {
                                    lineCell.errorCode = short.Parse(text);
                                }
                                break;
                        }
                        i++;
                        // After the tenth read the row is complete: the counter wraps and the
                        // collected LineCell becomes records under the same rules as ParseDOM.
                        if (i > 9)
                        {
                            i = 0;
                            var channelData = new ChannelData
                            {
                                ChannelId = channelId,
                                DateTime = lineCell.dateTime,
                                Value = lineCell.value,
                                ErrorCode = lineCell.errorCode
                            };

                            data.Add(channelData);

                            // Same change-point rule as in ParseDOM; cdcd carries over between
                            // rows of this sheet only.
                            if (cdcd == null || !cdcd.AlarmMinLevel.IsEqual(lineCell.minAlarm, 1e-7) ||
                                !cdcd.AlarmMaxLevel.IsEqual(lineCell.maxAlarm, 1e-7) ||
                                cdcd.EnableAlarmWarning != lineCell.enableAlarmWarning)
                            {
                                cdcd = new ChannelDataConfData
                                {
                                    ChannelId = channelId,
                                    DateTime = lineCell.dateTime,
                                    AlarmMinLevel = lineCell.minAlarm,
                                    AlarmMaxLevel = lineCell.maxAlarm,
                                    EnableAlarmWarning = (byte)lineCell.enableAlarmWarning
                                };

                                dataConf.Add(cdcd);
                            }
                            // A new LineCell, so fields missing from the next row stay at their
                            // defaults instead of carrying over from this one.
                            lineCell = new LineCell();
                            count++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds one row's parsed fields; enableAlarmWarning carries the 2/1 bits for min/max
        /// presence and is narrowed to byte when stored.
        /// </summary>
        private class LineCell
        {
            internal long dateTime;
            internal double value;
            internal int enableAlarmWarning;
            internal double minAlarm;
            internal double maxAlarm;
            internal short errorCode;
        }
    }
}
