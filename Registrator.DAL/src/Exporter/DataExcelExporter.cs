/*
 * Exports recorded measurement data to an xlsx workbook through the Open XML SDK, with one
 * worksheet per channel configuration in ascending channel number. Convert first calls Prepare,
 * which gathers each channel's data records, time-stamped alarm settings and relay readings into a
 * SheetChannel holding deferred queries and single-pass enumerators. On the normal path FillData
 * walks those enumerators in time order and appends styled rows straight to each sheet. When
 * IsTest is set, FillDataTest first turns every record into a Line of preformatted strings and
 * LineToExcel then writes them. Both writers add optional info and header rows, save the sheet,
 * optionally protect it and save the workbook, while Prepare, FillDataTest and LineToExcel record
 * their wall-clock durations in seconds.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Jalmenex.Base.Extensions;
using Registrator.DAL;
using Registrator.DAL.Db.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Builds on BaseExcelExporter, whose InsertWorksheet, ConstructCell, ConstructHeaderCell and
    /// ConstructTimeCell builders and whose IsTest, IsHeader, IsProtect, IsFirstInfoPageVisible and
    /// Precision settings are used throughout.
    /// </summary>
    public class DataExcelExporter : BaseExcelExporter<IExportData>, IDataExcelExporter
    {
        /// <summary>
        /// Working set for one worksheet: everything that belongs to one channel configuration.
        /// Prepare builds it, and FillData or FillDataTest consume it once, because the LINQ
        /// enumerators inside it cannot be rewound.
        /// </summary>
        protected internal class SheetChannel
        {
            /// <summary>
            /// Deferred filter over the whole IExportData.Data by ChannelId, so each enumeration
            /// rescans the full source. The writers enumerate it once per sheet.
            /// </summary>
            internal IEnumerable<IChannelData> channelData;

            internal IChannelConfData channelConf;

            /// <summary>
            /// Single-pass cursor over the channel's alarm settings, or null when the export has no
            /// DataConf. The writers call MoveNext on it to find the first entry and then advance
            /// it in step with the records, so its position is state shared across the steps of one
            /// sheet.
            /// </summary>
            internal IEnumerator<IChannelDataConfData> dataConf;

            /// <summary>
            /// Relays whose ChannelId equals the channel's Id (not its Number), sorted by relay
            /// Number. It is null when the export lacks relay configuration or relay data.
            /// </summary>
            internal IRelayConfData[] relayConf;

            /// <summary>
            /// One cursor per relay, parallel to relayConf, so index i reads the readings of
            /// relayConf[i]. It stays null when the channel has no relays.
            /// </summary>
            internal IEnumerator<IRelayData>[] relayData;

            /// <summary>
            /// Preformatted rows, filled only on the test path by FillDataTest and read by
            /// LineToExcel.
            /// </summary>
            internal List<DataExcelExporter.Line> lines;
        }

        /// <summary>
        /// One output row as text, in the column order ContructDataRow writes: time, value, min and
        /// max alarm, error code, then a value and error pair for each of up to four relays.
        /// </summary>
        protected internal class Line
        {
            internal string dateTime;
            internal string value;
            internal string minAlarm;
            internal string maxAlarm;
            internal string errorCode;
            internal string relay1Value;
            internal string relay1ErrorCode;
            internal string relay2Value;
            internal string relay2ErrorCode;
            internal string relay3Value;
            internal string relay3ErrorCode;
            internal string relay4Value;
            internal string relay4ErrorCode;

        }

        /// <summary>
        /// Seconds spent in Prepare. Because the per-channel filters are deferred, this covers
        /// building them and materialising relay arrays, not scanning the data itself.
        /// </summary>
        public double DataPrepareDuration { get; private set; }

        /// <summary>
        /// Seconds spent by FillDataTest turning records into Line objects; set only on the test
        /// path.
        /// </summary>
        public double DataToLineDuration { get; private set; }

        /// <summary>
        /// Seconds spent by LineToExcel writing Line objects to sheets; set only on the test path.
        /// </summary>
        public double LineDataToExcelDuration { get; private set; }


        #region Конструкторы

        /// <summary>
        /// Passes every setting to the base. Precision feeds every ToPrecisionString call here and
        /// also widens the value columns in GetColumns.
        /// </summary>
        public DataExcelExporter(IRegistratorInfo registratorInfo, int precision = 3, bool isFirstInfoPage = false, bool isHeader = true, bool isStyle = true)
            : base(registratorInfo, precision, isFirstInfoPage, isHeader, isStyle)
        {

        }


        /// <summary>
        /// Same as the constructor above, with an output path also handed to the base.
        /// </summary>
        public DataExcelExporter(IRegistratorInfo registratorInfo,
                                  string path,
                                  int precision = 3,
                                  bool isFirstInfoPage = false,
                                  bool isHeader = true,
                                  bool isStyle = true
                                  )
            : base(registratorInfo, path, precision, isFirstInfoPage, isHeader, isStyle)
        {

        }


        #endregion Конструкторы
      

        /// <summary>
        /// Сохранение данных в xlsx файл (много листов)
        /// </summary>
        /// <param name="data"></param>
        protected override DALResult Convert(WorkbookPart workbookPart, Sheets sheets, string hexConvertedPassword, WorkbookStylesPart stylesPart, IExportData data)
        {
            // Prepare must run before either writer, since both read the SheetChannel list it
            // builds and advance the enumerators inside it.
            var channelData = Prepare(data);

            // Test path: records first become Line objects, and LineToExcel then writes them, so
            // the two stages are timed apart.
            if (IsTest)
            {
                FillDataTest(channelData);
                LineToExcel(workbookPart, sheets, hexConvertedPassword, stylesPart, channelData);
                return new DALResult(1);
            }


            // во всех остальных случаях- заполняем листы
            FillData(workbookPart, sheets, hexConvertedPassword, stylesPart, channelData);
            // Both paths return DALResult(1) whatever the number of sheets or rows written.
            return new DALResult(1);

        }

        protected override Columns GetColumns()
        {
            // Uses integer division. Precision 3 adds 1, giving value columns of width 31, and
            // Precision 6 adds 3, giving width 33. Columns past 5, which hold relay cells, get no
            // custom width.
            int precisionAmountAdding = (Precision / 2);
            return new Columns(
                // ширина даты\времени по умолчанию
                 new Column
                 {
                     Min = 1,
                     Max = 1,
                     Width = 16,
                     CustomWidth = true,
                 },
                 // ширина значения
                new Column
                {
                    Min = 2,
                    Max = 4,
                    Width = 30 + precisionAmountAdding,
                    CustomWidth = true
                },
                // ширина ошибки
                 new Column
                 {
                     Min = 5,
                     Max = 5,
                     Width = 14,
                     CustomWidth = true
                 }

                );
        }

        /// <summary>
        /// Подготовка данных для их последующей записи
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected internal List<SheetChannel> Prepare(IExportData data)
        {
            var start = DateTime.Now;

            // Sheets are created in this order, so worksheet tabs follow ascending channel Number.
            var channelConfs = data.ChannelConf.OrderBy(it => it.Number);

            List<SheetChannel> channelData = new List<SheetChannel>();

            // Заполняем листы
            foreach (var conf in channelConfs)
            {
                // channelData and dataConf match records by the channel Number, while relays below
                // match by conf.Id. The ?. leaves dataConf null when DataConf is null, and the
                // writers test for that.
                var item = new SheetChannel
                {
                    channelConf = conf,
                    channelData = data.Data.Where(it => it.ChannelId == conf.Number),
                    dataConf = data.DataConf?.Where(it => it.ChannelId == conf.Number).GetEnumerator(),
                };
                // Relays are considered only when both relay configuration and relay readings
                // exist. Otherwise relayConf and relayData stay null and the sheet has no relay
                // columns.
                if (data.RelayConf != null && data.RelayData != null)
                {
                    // ToArray fixes relay order by Number, which decides which relay fills the
                    // first to fourth relay column pair.
                    item.relayConf = data.RelayConf.Where(it => it.ChannelId == conf.Id).OrderBy(it => it.Number).ToArray();

                    // With no matching relays, relayData is left null, which FillData and
                    // FillDataTest treat as a channel without relays.
                    if (item.relayConf.Any())
                    {
                        var ids = item.relayConf.Select(it => it.Id).ToArray();

                        item.relayData = new IEnumerator<IRelayData>[item.relayConf.Length];
                        for (int i = 0; i < item.relayConf.Length; ++i)
                        {
                            // Copied into a local declared inside the loop so each lambda captures
                            // its own relay Id. Capturing i instead would make every deferred
                            // filter see i's final value when it is enumerated later.
                            var number = ids[i];
                            item.relayData[i] = data.RelayData.Where(it => it.RelayId == number).GetEnumerator();
                        }
                    }

                }

                channelData.Add(item);
            }

            // Wall-clock time from DateTime.Now, in seconds.
            DataPrepareDuration = (DateTime.Now - start).TotalSeconds;

            return channelData;
        }

        /// <summary>
        /// Получить название страници по входному каналу (в формате Канал Н.Н)
        /// 31 максимально допустимое количество символов в имени вкладки, с учетом формата Название.Номер по 2 символа
        /// </summary>
        /// <param name="channelConf">Конфигурация канала</param>
        /// <returns>Название страницы</returns>
        private string GetPageName(IChannelConfData channelConf)
        {
            // Without a name, the number appears on both sides of the dot; for example, Number 3
            // gives Канал 3.3.
            if (string.IsNullOrEmpty(channelConf.Name))
            {
                return $"Канал {channelConf.Number}.{channelConf.Number}";
            }
            // The suffix is a dot plus the number: 2 characters up to 9 and 3 from 10. For
            // example, a 30-character name with Number 12 gives 30 + 3 = 33 > 26, so the first 23
            // characters are kept and .12 is appended, 26 characters in all. A 24-character name
            // with Number 5 gives exactly 26 and is kept whole.
            if ((channelConf.Name.Length + (channelConf.Number > 9 ? 3 : 2)) > 26)
            {
                return $"{channelConf.Name.Substring(0, 26 - (channelConf.Number > 9 ? 3 : 2))}.{channelConf.Number}";
            }
            else
            {
                return $"{channelConf.Name}.{channelConf.Number}";
            }
        }

        /// <summary>
        /// Запись подготовленных данных в xlsx файл
        /// </summary>
        /// <param name="workbookPart"></param>
        /// <param name="sheets"></param>
        /// <param name="hexConvertedPassword"></param>
        /// <param name="stylesPart"></param>
        /// <param name="channelData"></param>
        protected internal void FillData(WorkbookPart workbookPart, Sheets sheets, string hexConvertedPassword, WorkbookStylesPart stylesPart, IList<SheetChannel> channelData)
        {
            foreach (var item in channelData)
            {
                // Relay columns need both arrays present and non-empty. Prepare leaves relayData
                // null for a channel without relays, so the null test covers that case.
                var hasRelays = item.relayConf != null
                             && item.relayData != null
                             && !(!item.relayConf.Any() || !item.relayData.Any());

                var sheet = InsertWorksheet(workbookPart, sheets, GetPageName(item.channelConf), !hasRelays, false);
                SheetData sheetData = sheet.Worksheet.GetFirstChild<SheetData>();

                // When this flag is false, every channel sheet starts with the registrator info
                // row, optionally preceded by its header row.
                if (!IsFirstInfoPageVisible)
                {
                    // Добавляем тег row
                    if (IsHeader)
                    {
                        sheetData.Append(ConstructInfoHeaderRow(stylesPart));
                    }
                    // base.ConstructRow builds the registrator info row and is separate from the
                    // data-row ConstructRow overloads below.
                    Row rowInfo = base.ConstructRow(registratorInfo, stylesPart);
                    sheetData.Append(rowInfo);
                }

                // This MoveNext both tests whether settings exist and positions the cursor on the
                // first entry, which the later branches read as Current. A channel without
                // settings gets plain rows with empty alarm columns.
                if (item.dataConf == null || !item.dataConf.MoveNext())
                {

                    if (IsHeader)
                    {
                        sheetData.Append(ConstructDataHeaderRow(stylesPart));
                    }
                    foreach (var data in item.channelData)
                    {
                        var row = ConstructRow(data, stylesPart);
                        sheetData.Append(row);
                    }
                }
                else if (!hasRelays)
                {
                    // dataConfPrevious is the setting in force and dataConf is the next one still
                    // ahead. A null next means the last setting applies to every remaining record.
                    var dataConfPrevious = item.dataConf.Current;
                    var dataConf = item.dataConf.MoveNext() ? item.dataConf.Current : null;

                    if (IsHeader)
                    {
                        sheetData.Append(ConstructDataHeaderRow(stylesPart));
                    }

                    foreach (var data in item.channelData)
                    {
                        if (dataConf != null)
                        {
                            // This merge walk needs records and settings both in ascending
                            // DateTime order; each setting applies from its own time until the
                            // next one. For example, with settings at 10 and 20 and records at 5,
                            // 15 and 25, records 5 and 15 use the first setting, while 25 moves
                            // the cursor and uses the setting from 20. Records earlier than the
                            // first setting still get the first setting.
                            while (data.DateTime >= dataConf.DateTime)
                            {
                                dataConfPrevious = dataConf;
                                dataConf = item.dataConf.MoveNext() ? item.dataConf.Current : null;
                                if (dataConf == null) break;
                            }
                        }

                        // dataConfPrevious holds at least the first setting, since this branch
                        // runs only after MoveNext found one.
                        var dataRow = ConstructRow(data, dataConfPrevious, stylesPart);
                        sheetData.Append(dataRow);
                    }
                }
                else
                {
                    // has relays
                    if (IsHeader)
                    {
                        // Passing null for relayNumber gives relay headers numbered 1 to 4,
                        // whatever the Numbers in relayConf are.
                        sheetData.Append(ConstructDataHeaderRowWithRelay(stylesPart, null));
                    }

                    // For each relay, minMaxAlram holds the next reading not yet reached and
                    // relayPrevious the reading currently in force, the same pairing used for the
                    // settings.
                    var minMaxAlram = new IRelayData[item.relayData.Length];
                    var relayPrevious = new IRelayData[item.relayData.Length];

                    // item.dataConf already points at the first setting because of the MoveNext in
                    // the branch test above.
                    var dataConfPrevious_2 = item.dataConf.Current;
                    var dataConf_2 = item.dataConf.MoveNext() ? item.dataConf.Current : null;

                    var countElelement = item.relayData.Length;
                    // Primes each relay cursor with two readings: the first becomes the current
                    // value whatever its time, and the second is the next one to wait for. A relay
                    // with one reading keeps it for every row, and one with none leaves null,
                    // which shows as empty cells.
                    for (int i = 0; i < countElelement; i++)
                    {
                        var current = item.relayData[i];
                        if (current.MoveNext())
                        {
                            relayPrevious[i] = current.Current;
                        }
                        if (current.MoveNext())
                        {
                            minMaxAlram[i] = current.Current;
                        }
                    }


                    foreach (var data in item.channelData)
                    {
                        if (dataConf_2 != null)
                        {
                            while (data.DateTime >= dataConf_2.DateTime)
                            {
                                dataConfPrevious_2 = dataConf_2;
                                dataConf_2 = item.dataConf.MoveNext() ? item.dataConf.Current : null;
                                if (dataConf_2 == null) break;
                            }
                        }

                        // Each relay advances independently by the same rule as the settings.
                        // Relays sampled at different times therefore show their latest reading at
                        // or before the record's time, apart from the first reading, which applies
                        // from the start.
                        for (int i = 0; i < countElelement; i++)
                        {
                            var minMax = minMaxAlram[i];
                            if (minMax != null)
                            {
                                while (data.DateTime >= minMax.DateTime)
                                {
                                    relayPrevious[i] = minMax;
                                    IEnumerator<IRelayData> current = item.relayData[i];
                                    minMax = current.MoveNext() ? current.Current : null;
                                    minMaxAlram[i] = minMax;
                                    if (minMax == null) break;
                                }
                            }
                        }
                        // ConstructRow reads only the first four entries of relayPrevious, so any
                        // further relays advance above but are not written.
                        Row dataRow = ConstructRow(data, dataConfPrevious_2, relayPrevious, stylesPart);
                        sheetData.Append(dataRow);
                    }
                }

                // Writes this sheet's rows to its worksheet part before the next channel is
                // processed.
                sheet.Worksheet.Save();

                // установка пароля и запрет редактирования листа
                if (IsProtect)
                {
                    // Locks the sheet, its objects and scenarios with the password value passed
                    // into Convert.
                    SheetProtection sheetProtection = new SheetProtection()
                    {
                        Sheet = true,
                        Objects = true,
                        Scenarios = true,
                        Password = hexConvertedPassword
                    };
                    // The spreadsheet schema puts sheetProtection directly after sheetData.
                    // Placing it elsewhere yields a file that Excel reports as damaged.
                    sheet.Worksheet.InsertAfter(sheetProtection, sheetData);
                }

                workbookPart.Workbook.Save();
            }
        }

        /// <summary>
        /// Test-path counterpart of FillData: it walks the same enumerators by the same rules but
        /// fills item.lines instead of appending rows. Unlike FillData, its relay branch writes
        /// both alarm levels whatever EnableAlarmWarning holds, and it marks blanks with null
        /// rather than empty strings.
        /// </summary>
        private void FillDataTest(IList<SheetChannel> channelData)
        {
            var start = DateTime.Now;

            foreach (var item in channelData)
            {
                item.lines = new List<Line>();

                // Same first-entry test as FillData. Records here become time, value and error
                // only, leaving the alarm and relay fields null.
                if (item.dataConf == null || !item.dataConf.MoveNext())
                {
                    foreach (var data in item.channelData)
                    {
                        var row = new Line
                        {
                            dateTime = new DateTime(data.DateTime).ToTimeString(),
                            value = data.ErrorCode > 0 ? "" : data.Value.ToPrecisionString(Precision),
                            errorCode = data.ErrorCode > 0 ? data.ErrorCode.ToString() : "",
                        };
                        item.lines.Add(row);
                    }
                    continue;
                }


                // Same condition as hasRelays in FillData: a channel without usable relays gets
                // alarm levels but no relay fields.
                if (item.relayConf == null
                    || item.relayData == null
                    || !item.relayConf.Any() 
                    || !item.relayData.Any())
                {

                    // prevDataConf is the first setting, already positioned by the MoveNext above,
                    // and dataConf the next one ahead.
                    var prevDataConf = item.dataConf.Current;
                    var dataConf = item.dataConf.MoveNext() ? item.dataConf.Current : null;

                    foreach (var data in item.channelData)
                    {
                        if (dataConf != null)
                        {
                            while (data.DateTime >= dataConf.DateTime)
                            {
                                prevDataConf = dataConf;
                                dataConf = item.dataConf.MoveNext() ? item.dataConf.Current : null;
                                if (dataConf == null) break;
                            }
                        }

                        // Bit 1 of EnableAlarmWarning controls the min level and bit 0 the max
                        // level. A cleared bit gives a single space.
                        var emergencyValueActivated = prevDataConf.EnableAlarmWarning;

                        var row = new Line
                        {
                            dateTime = new DateTime(data.DateTime).ToTimeString(),
                            value = data.ErrorCode > 0 ? "" : data.Value.ToPrecisionString(Precision),
                            minAlarm = emergencyValueActivated.GetBit(1) ? prevDataConf.AlarmMinLevel.ToPrecisionString(Precision) : " ",
                            maxAlarm = emergencyValueActivated.GetBit(0) ? prevDataConf.AlarmMaxLevel.ToPrecisionString(Precision) : " ",
                            errorCode = data.ErrorCode > 0 ? data.ErrorCode.ToString() : "",
                        };
                        item.lines.Add(row);
                    }
                    continue;
                }

                var countElelement = item.relayData.Length;

                var minMaxAlram = new IRelayData[countElelement];
                var relayPrevious = new IRelayData[countElelement];
                // Like FillData, the first setting is already Current from the earlier MoveNext.
                var prevDataConf_2 = item.dataConf.Current;
                var dataConf_2 = item.dataConf.MoveNext() ? item.dataConf.Current : null;

                // Same priming as FillData: the first reading is current and the second is next.
                for (int i = 0; i < countElelement; i++)
                {
                    var current = item.relayData[i];
                    if (current.MoveNext())
                    {
                        relayPrevious[i] = current.Current;
                    }
                    if (current.MoveNext())
                    {
                        minMaxAlram[i] = current.Current;
                    }
                }

                foreach (var data in item.channelData)
                {
                    if (dataConf_2 != null)
                    {
                        while (data.DateTime >= dataConf_2.DateTime)
                        {
                            prevDataConf_2 = dataConf_2;
                            dataConf_2 = item.dataConf.MoveNext() ? item.dataConf.Current : null;
                            if (dataConf_2 == null) break;
                        }
                    }

                    // Same independent per-relay advance as in FillData.
                    for (int i = 0; i < countElelement; i++)
                    {
                        var minMax = minMaxAlram[i];
                        if (minMax != null)
                        {
                            while (data.DateTime >= minMax.DateTime)
                            {
                                relayPrevious[i] = minMax;
                                var current = item.relayData[i];
                                minMax = current.MoveNext() ? current.Current : null;
                                minMaxAlram[i] = minMax;
                                if (minMax == null) break;
                            }
                        }
                    }

                    // ElementAtOrDefault returns null past the end, so a channel with fewer than
                    // four relays gets null relay fields, and relays past the fourth are dropped.
                    var relay1 = relayPrevious.ElementAtOrDefault(0);
                    var relay2 = relayPrevious.ElementAtOrDefault(1);
                    var relay3 = relayPrevious.ElementAtOrDefault(2);
                    var relay4 = relayPrevious.ElementAtOrDefault(3);

                    // A relay value is blank when the relay is missing or reports an error. Its
                    // error field is set only for a present relay whose ErrorCode is above 0.
                    var row = new Line
                    {
                        dateTime = (new DateTime(data.DateTime)).ToTimeString(),
                        value = data.ErrorCode > 0 ? null : data.Value.ToPrecisionString(Precision),
                        minAlarm = prevDataConf_2.AlarmMinLevel.ToPrecisionString(Precision),
                        maxAlarm = prevDataConf_2.AlarmMaxLevel.ToPrecisionString(Precision),
                        errorCode = data.ErrorCode > 0 ? data.ErrorCode.ToString() : null,

                        relay1Value = (relay1 == null || relay1.ErrorCode > 0) ? null : relay1.Value.ToPrecisionString(Precision),
                        relay1ErrorCode = (relay1 != null && relay1.ErrorCode > 0) ? relay1.ErrorCode.ToString() : null,

                        relay2Value = (relay2 == null || relay2.ErrorCode > 0) ? null : relay2.Value.ToPrecisionString(Precision),
                        relay2ErrorCode = (relay2 != null && relay2.ErrorCode > 0) ? relay2.ErrorCode.ToString() : null,

                        relay3Value = (relay3 == null || relay3.ErrorCode > 0) ? null : relay3.Value.ToPrecisionString(Precision),
                        relay3ErrorCode = (relay3 != null && relay3.ErrorCode > 0) ? relay3.ErrorCode.ToString() : null,

                        relay4Value = (relay4 == null || relay4.ErrorCode > 0) ? null : relay4.Value.ToPrecisionString(Precision),
                        relay4ErrorCode = (relay4 != null && relay4.ErrorCode > 0) ? relay4.ErrorCode.ToString() : null,


                    };
                    item.lines.Add(row);
                }
            }

            DataToLineDuration = (DateTime.Now - start).TotalSeconds;
        }

        /// <summary>
        /// Writes the Line objects built by FillDataTest, one sheet per channel, with the same info
        /// rows, save and protection steps as FillData.
        /// </summary>
        private void LineToExcel(WorkbookPart workbookPart, Sheets sheets, string hexConvertedPassword, WorkbookStylesPart stylesPart, IList<SheetChannel> channelData)
        {

            var start = DateTime.Now;

            foreach (var item in channelData)
            {
                // Passes false where FillData passes the negation of hasRelays.
                var sheet = InsertWorksheet(workbookPart, sheets, GetPageName(item.channelConf), false, false);
                SheetData sheetData = sheet.Worksheet.GetFirstChild<SheetData>();

                if (!IsFirstInfoPageVisible)
                {
                    // Добавляем тег row
                    if (IsHeader)
                    {
                        sheetData.Append(ConstructInfoHeaderRow(stylesPart));
                    }
                    Row rowInfo = base.ConstructRow(registratorInfo, stylesPart);
                    sheetData.Append(rowInfo);
                }

                if (IsHeader)
                {
                    sheetData.Append(ConstructDataHeaderRow(stylesPart));
                }

                // Every line becomes a 13-cell row whichever branch of FillDataTest produced it.
                foreach (var data in item.lines)
                {
                    sheetData.Append(ContructDataRow(data, stylesPart));
                }
                sheet.Worksheet.Save();

                // установка пароля и запрет редактирования листа
                if (IsProtect)
                {
                    SheetProtection sheetProtection = new SheetProtection()
                    {
                        Sheet = true,
                        Objects = true,
                        Scenarios = true,
                        Password = hexConvertedPassword
                    };
                    sheet.Worksheet.InsertAfter(sheetProtection, sheetData);
                }

                workbookPart.Workbook.Save();
            }
            LineDataToExcelDuration = (DateTime.Now - start).TotalSeconds;

        }

        /// <summary>
        /// Header for channels without relays, with five columns: time, value, min alarm, max alarm
        /// and error.
        /// </summary>
        private Row ConstructDataHeaderRow(WorkbookStylesPart stylesPart)
        {

            if (stylesPart == null)
            {
                return new Row(ConstructHeaderCell("Дата\\время"),
                               ConstructHeaderCell("Значение"),
                               ConstructHeaderCell("Мин.Авар Значение"),
                               ConstructHeaderCell("Макc.Авар Значение"),
                               ConstructHeaderCell("Ошибка"));
            }
            else
            {
                // Uses the second-to-last cell format as the header style. The styled builders
                // here assume the stylesheet's cell formats end with four entries used, from the
                // last back, for plain cells, headers, numbers and times. It therefore needs at
                // least four entries, or the unsigned offsets wrap around.
                uint styleIndex = (uint)(stylesPart.Stylesheet.CellFormats.ChildElements.Count - 2);

                return new Row(ConstructHeaderCell("Дата\\время", CellValues.String, styleIndex),
                               ConstructHeaderCell("Значение", CellValues.String, styleIndex),
                               ConstructHeaderCell("Мин.Авар Значение", CellValues.String, styleIndex),
                               ConstructHeaderCell("Макc.Авар Значение", CellValues.String, styleIndex),
                               ConstructHeaderCell("Ошибка", CellValues.String, styleIndex));

            }
        }

        /// <summary>
        /// Header for channels with relays: the five base columns plus a value and error column for
        /// each of four relays. relayNumber labels them only when it holds exactly four numbers;
        /// otherwise, including the null FillData passes, they are numbered 1 to 4.
        /// </summary>
        private Row ConstructDataHeaderRowWithRelay(WorkbookStylesPart stylesPart, int[] relayNumber)
        {

            if (stylesPart == null)
            {
                Row row = new Row(ConstructHeaderCell("Дата\\время"),
                                  ConstructHeaderCell("Значение"),
                                  ConstructHeaderCell("Мин.Авар Значение"),
                                  ConstructHeaderCell("Макc.Авар Значение"),
                                  ConstructHeaderCell("Ошибка"));
                if (relayNumber != null && relayNumber.Length == 4)
                {
                    row.Append(ConstructHeaderCell("Реле " + relayNumber[0].ToString()),
                               ConstructHeaderCell("Ошибка " + relayNumber[0].ToString()),
                               ConstructHeaderCell("Реле " + relayNumber[1].ToString()),
                               ConstructHeaderCell("Ошибка " + relayNumber[1].ToString()),
                               ConstructCell("Реле " + relayNumber[2].ToString()),
                               ConstructHeaderCell("Ошибка " + relayNumber[2].ToString()),
                               ConstructHeaderCell("Реле " + relayNumber[3].ToString()),
                               ConstructHeaderCell("Ошибка " + relayNumber[3].ToString()));
                }
                else
                {
                    row.Append(ConstructHeaderCell("Реле 1"),
                               ConstructHeaderCell("Ошибка 1"),
                               ConstructHeaderCell("Реле 2"),
                               ConstructHeaderCell("Ошибка 2"),
                               ConstructHeaderCell("Реле 3"),
                               ConstructHeaderCell("Ошибка 3"),
                               ConstructHeaderCell("Реле 4"),
                               ConstructHeaderCell("Ошибка 4"));
                }
                return row;
            }
            else
            {
                uint styleIndex = (uint)(stylesPart == null ? 0 : stylesPart.Stylesheet.CellFormats.ChildElements.Count - 2);

                Row row = new Row(ConstructHeaderCell("Дата\\время", CellValues.String, styleIndex),
                                  ConstructHeaderCell("Значение", CellValues.String, styleIndex),
                                  ConstructHeaderCell("Мин.Авар Значение", CellValues.String, styleIndex),
                                  ConstructHeaderCell("Макc.Авар Значение", CellValues.String, styleIndex),
                                  ConstructHeaderCell("Ошибка", CellValues.String, styleIndex));

           
                if (relayNumber != null && relayNumber.Length == 4)
                {
                    row.Append(ConstructHeaderCell("Реле " + relayNumber[0].ToString(), CellValues.String, styleIndex),
                               ConstructHeaderCell("Ошибка " + relayNumber[0].ToString(), CellValues.String, styleIndex),
                               ConstructHeaderCell("Реле " + relayNumber[1].ToString(), CellValues.String, styleIndex),
                               ConstructHeaderCell("Ошибка " + relayNumber[1].ToString(), CellValues.String, styleIndex),
                               ConstructHeaderCell("Реле " + relayNumber[2].ToString(), CellValues.String, styleIndex),
                               ConstructHeaderCell("Ошибка " + relayNumber[2].ToString(), CellValues.String, styleIndex),
                               ConstructHeaderCell("Реле " + relayNumber[3].ToString(), CellValues.String, styleIndex),
                               ConstructHeaderCell("Ошибка " + relayNumber[3].ToString(), CellValues.String, styleIndex));
                }
                else
                {
                    row.Append(ConstructHeaderCell("Реле 1", CellValues.String, styleIndex),
                               ConstructHeaderCell("Ошибка 1", CellValues.String, styleIndex),
                               ConstructHeaderCell("Реле 2", CellValues.String, styleIndex),
                               ConstructHeaderCell("Ошибка 2", CellValues.String, styleIndex),
                               ConstructHeaderCell("Реле 3", CellValues.String, styleIndex),
                               ConstructHeaderCell("Ошибка 3", CellValues.String, styleIndex),
                               ConstructHeaderCell("Реле 4", CellValues.String, styleIndex),
                               ConstructHeaderCell("Ошибка 4", CellValues.String, styleIndex));
                }

                return row;
            }
        }

        /// <summary>
        /// Row for a channel without alarm settings. A record with ErrorCode above 0 gets an empty
        /// text value and its code in the error column; otherwise the value is written as a number
        /// with Precision applied and the error column stays empty. Both alarm columns are always
        /// empty.
        /// </summary>
        private Row ConstructRow(IChannelData data, WorkbookStylesPart stylesPart)
        {
            var datetime = new DateTime(data.DateTime);

            if (stylesPart == null)
            {
                return new Row(// информация о дате и время
                                      ConstructCell(datetime.ToTimeString()),
                                      // информация о результате измерения
                                      ConstructCell(data.ErrorCode > 0 ? "" : data.Value.ToPrecisionString(Precision), data.ErrorCode > 0 ? CellValues.String : CellValues.Number),
                                      // информация о уровне аварии
                                      ConstructCell(""),
                                      ConstructCell(""),
                                      // информация об ошибки
                                      ConstructCell(data.ErrorCode > 0 ? data.ErrorCode.ToString() : ""));
            }

            // получаем индекс стиля
            uint styleIndex = (uint)(stylesPart.Stylesheet.CellFormats.ChildElements.Count - 1);

            // Style offsets from the last cell format: the time cell uses styleIndex - 3, a
            // numeric value styleIndex - 2, and text cells styleIndex itself.
            return new Row(// информация о дате и время                             
                                  ConstructTimeCell(datetime, styleIndex - 3),
                                  // информация о результате измерения
                                  ConstructCell(data.ErrorCode > 0 ? "" : data.Value.ToPrecisionString(Precision),
                                  data.ErrorCode > 0 ? CellValues.String : CellValues.Number, data.ErrorCode > 0 ? styleIndex : styleIndex - 2),
                                  // информация о уровне аварии
                                  ConstructCell("", styleIndex),
                                  ConstructCell("", styleIndex),
                                  // информация об ошибки
                                  ConstructCell(data.ErrorCode > 0 ? data.ErrorCode.ToString() : "", styleIndex));

        }

        /// <summary>
        /// Row for a channel with alarm settings but no relays. dataConf is the setting in force
        /// for this record, chosen by FillData's walk, and is dereferenced without a null check.
        /// </summary>
        private Row ConstructRow(IChannelData data, IChannelDataConfData dataConf, WorkbookStylesPart stylesPart)
        {
            var datetime = new DateTime(data.DateTime);

            // Bit 1 of this byte shows the min alarm level and bit 0 the max level. A cleared bit
            // writes a single space in that column.
            byte emergencyValueActivated = dataConf.EnableAlarmWarning;

            // запись данных, без использования стилей
            if (stylesPart == null)
            {
                return new Row(// информация о дате и время
                                      ConstructCell(datetime.ToTimeString()),
                                      // информация о результате измерения
                                      ConstructCell(data.ErrorCode > 0 ? "" : data.Value.ToPrecisionString(Precision), data.ErrorCode > 0 ? CellValues.String : CellValues.Number),
                                      // информация о уровне аварии
                                      ConstructCell(emergencyValueActivated.GetBit(1) ? dataConf.AlarmMinLevel.ToPrecisionString(Precision) : " ", CellValues.Number),
                                      ConstructCell(emergencyValueActivated.GetBit(0) ? dataConf.AlarmMaxLevel.ToPrecisionString(Precision) : " ", CellValues.Number),
                                      // информация об ошибки
                                      ConstructCell(data.ErrorCode > 0 ? data.ErrorCode.ToString() : ""));
            }

            // получаем индекс стиля
            uint styleIndex = (uint)(stylesPart.Stylesheet.CellFormats.ChildElements.Count - 1);

            return new Row(// информация о дате и время                             
                                  ConstructTimeCell(datetime, styleIndex - 3),
                                  // информация о результате измерения
                                  ConstructCell(data.ErrorCode > 0 ? "" : data.Value.ToPrecisionString(Precision),
                                  data.ErrorCode > 0 ? CellValues.String : CellValues.Number, data.ErrorCode > 0 ? styleIndex : styleIndex - 2),
                                  // информация о уровне аварии
                                  ConstructCell(emergencyValueActivated.GetBit(1) ? dataConf.AlarmMinLevel.ToPrecisionString(Precision) : " ", CellValues.Number, styleIndex - 2),
                                  ConstructCell(emergencyValueActivated.GetBit(0) ? dataConf.AlarmMaxLevel.ToPrecisionString(Precision) : " ", CellValues.Number, styleIndex - 2),
                                  // информация об ошибки
                                  ConstructCell(data.ErrorCode > 0 ? data.ErrorCode.ToString() : "", styleIndex));

        }

        /// <summary>
        /// Row for a channel with relays: the columns of the alarm-setting row, plus a value and
        /// error cell for each of the first four entries of relayData, which follow relayConf
        /// order.
        /// </summary>
        private Row ConstructRow(IChannelData data, IChannelDataConfData dataConf, IRelayData[] relayData, WorkbookStylesPart stylesPart)
        {
            byte emergencyValueActivated = dataConf.EnableAlarmWarning;

            // ElementAtOrDefault yields null past the end, so fewer than four relays leave the
            // trailing relay cells blank.
            var minMaxAlram1 = relayData.ElementAtOrDefault(0);
            var minMaxAlram2 = relayData.ElementAtOrDefault(1);
            var minMaxAlram3 = relayData.ElementAtOrDefault(2);
            var minMaxAlram4 = relayData.ElementAtOrDefault(3);

            // True when a relay is missing or reports an error; its value cell is then null and
            // typed as text. Its error cell shows the code only when the relay exists and
            // ErrorCode is above 0.
            var min1Max1Error = (minMaxAlram1 == null || minMaxAlram1.ErrorCode > 0);
            var min2Max2Error = (minMaxAlram2 == null || minMaxAlram2.ErrorCode > 0);
            var min3Max3Error = (minMaxAlram3 == null || minMaxAlram3.ErrorCode > 0);
            var min4Max4Error = (minMaxAlram4 == null || minMaxAlram4.ErrorCode > 0);

            // запись данных, без использования стилей
            if (stylesPart == null)
            {
                // Unlike the rows without relays, an error-bearing value and an empty error code
                // are passed here as null rather than an empty string.
                return new Row(// информация о дате и время
                                      ConstructCell(new DateTime(data.DateTime).ToTimeString()),
                                      // информация о результате измерения
                                      ConstructCell(data.ErrorCode > 0 ? null : data.Value.ToPrecisionString(Precision), data.ErrorCode > 0 ? CellValues.String : CellValues.Number),
                                      // информация о уровне аварии
                                      ConstructCell(emergencyValueActivated.GetBit(1) ? dataConf.AlarmMinLevel.ToPrecisionString(Precision) : " ", CellValues.Number),
                                      ConstructCell(emergencyValueActivated.GetBit(0) ? dataConf.AlarmMaxLevel.ToPrecisionString(Precision) : " ", CellValues.Number),
                                      // информация об ошибки
                                      ConstructCell(data.ErrorCode > 0 ? data.ErrorCode.ToString() : null),
                                      // информация о реле 
                                      ConstructCell(min1Max1Error ? null : minMaxAlram1.Value.ToPrecisionString(Precision), min1Max1Error ? CellValues.String : CellValues.Number),
                                      ConstructCell((minMaxAlram1 == null || minMaxAlram1.ErrorCode <= 0) ? null : minMaxAlram1.ErrorCode.ToString()),
                                      ConstructCell(min2Max2Error ? null : minMaxAlram2.Value.ToPrecisionString(Precision), min2Max2Error ? CellValues.String : CellValues.Number),
                                      ConstructCell((minMaxAlram2 == null || minMaxAlram2.ErrorCode <= 0) ? null : minMaxAlram2.ErrorCode.ToString()),
                                      ConstructCell(min3Max3Error ? null : minMaxAlram3.Value.ToPrecisionString(Precision), min3Max3Error ? CellValues.String : CellValues.Number),
                                      ConstructCell((minMaxAlram3 == null || minMaxAlram3.ErrorCode <= 0) ? null : minMaxAlram3.ErrorCode.ToString()),
                                      ConstructCell(min4Max4Error ? null : minMaxAlram4.Value.ToPrecisionString(Precision), min4Max4Error ? CellValues.String : CellValues.Number),
                                      ConstructCell((minMaxAlram4 == null || minMaxAlram4.ErrorCode <= 0) ? null : minMaxAlram4.ErrorCode.ToString())
                                      );
            }

            // получаем индекс стиля
            uint styleIndex = (uint)(stylesPart.Stylesheet.CellFormats.ChildElements.Count - 1);

            // Relay value cells take the number style when the reading is present and valid and
            // the plain style otherwise. Relay error cells always use the plain style.
            return new Row(// информация о дате и время                             
                                  ConstructTimeCell(new DateTime(data.DateTime), styleIndex - 3),
                                  // информация о результате измерения
                                  ConstructCell(data.ErrorCode > 0 ? null : data.Value.ToPrecisionString(Precision), data.ErrorCode > 0 ? CellValues.String : CellValues.Number, data.ErrorCode > 0 ? styleIndex : styleIndex - 2),
                                  // информация о уровне аварии
                                  ConstructCell(emergencyValueActivated.GetBit(1) ? dataConf.AlarmMinLevel.ToPrecisionString(Precision) : " ", CellValues.Number, styleIndex - 2),
                                  ConstructCell(emergencyValueActivated.GetBit(0) ? dataConf.AlarmMaxLevel.ToPrecisionString(Precision) : " ", CellValues.Number, styleIndex - 2),
                                  // информация об ошибки
                                  ConstructCell(data.ErrorCode > 0 ? data.ErrorCode.ToString() : null, styleIndex),
                                  // информация о реле                             
                                  ConstructCell(min1Max1Error ? null : minMaxAlram1.Value.ToPrecisionString(Precision), min1Max1Error ? CellValues.String : CellValues.Number, min1Max1Error ? styleIndex : styleIndex - 2),
                                  ConstructCell((minMaxAlram1 == null || minMaxAlram1.ErrorCode <= 0) ? null : minMaxAlram1.ErrorCode.ToString(), styleIndex),
                                  ConstructCell(min2Max2Error ? null : minMaxAlram2.Value.ToPrecisionString(Precision), min2Max2Error ? CellValues.String : CellValues.Number, min2Max2Error ? styleIndex : styleIndex - 2),
                                  ConstructCell((minMaxAlram2 == null || minMaxAlram2.ErrorCode <= 0) ? null : minMaxAlram2.ErrorCode.ToString(), styleIndex),
                                  ConstructCell(min3Max3Error ? null : minMaxAlram3.Value.ToPrecisionString(Precision), min3Max3Error ? CellValues.String : CellValues.Number, min3Max3Error ? styleIndex : styleIndex - 2),
                                  ConstructCell((minMaxAlram3 == null || minMaxAlram3.ErrorCode <= 0) ? null : minMaxAlram3.ErrorCode.ToString(), styleIndex),
                                  ConstructCell(min4Max4Error ? null : minMaxAlram4.Value.ToPrecisionString(Precision), min4Max4Error ? CellValues.String : CellValues.Number, min4Max4Error ? styleIndex : styleIndex - 2),
                                  ConstructCell((minMaxAlram4 == null || minMaxAlram4.ErrorCode <= 0) ? null : minMaxAlram4.ErrorCode.ToString(), styleIndex)
                                  );

        }

        /// <summary>
        /// Writes a Line's 13 fields in order with no cell type passed, so the values keep the text
        /// FillDataTest formatted.
        /// </summary>
        private Row ContructDataRow(Line line, WorkbookStylesPart stylesPart)
        {
            if (stylesPart == null)
            {
                return new Row
                (
                // информация о дате и время
                    ConstructCell(line.dateTime),
                // информация о результате измерения
                    ConstructCell(line.value),
                // информация о уровне аварии
                    ConstructCell(line.minAlarm),
                    ConstructCell(line.maxAlarm),
                // информация об ошибки
                    ConstructCell(line.errorCode),
                // информация о реле 
                    ConstructCell(line.relay1Value),
                    ConstructCell(line.relay1ErrorCode),
                    ConstructCell(line.relay2Value),
                    ConstructCell(line.relay2ErrorCode),
                    ConstructCell(line.relay3Value),
                    ConstructCell(line.relay3ErrorCode),
                    ConstructCell(line.relay4Value),
                    ConstructCell(line.relay4ErrorCode)
                );
            }
            else
            {
                // получаем индекс стиля
                uint styleIndex = (uint)(stylesPart.Stylesheet.CellFormats.ChildElements.Count - 1);

                // The styled branch gives every cell the last cell format, including the time and
                // value cells that FillData styles separately.
                return new Row
                (
                  // информация о дате и время
                      ConstructCell(line.dateTime, styleIndex),
                  // информация о результате измерения
                      ConstructCell(line.value, styleIndex),
                  // информация о уровне аварии
                    ConstructCell(line.minAlarm, styleIndex),
                    ConstructCell(line.maxAlarm, styleIndex),
                  // информация об ошибки
                      ConstructCell(line.errorCode, styleIndex),
                // информация о реле 
                    ConstructCell(line.relay1Value, styleIndex),
                    ConstructCell(line.relay1ErrorCode, styleIndex),
                    ConstructCell(line.relay2Value, styleIndex),
                    ConstructCell(line.relay2ErrorCode, styleIndex),
                    ConstructCell(line.relay3Value, styleIndex),
                    ConstructCell(line.relay3ErrorCode, styleIndex),
                    ConstructCell(line.relay4Value, styleIndex),
                    ConstructCell(line.relay4ErrorCode, styleIndex)
                );
            }
        }
    }
}
