/*
 * Writes exported channel readings into an Excel workbook made from a template file, with one
 * worksheet per channel. Open binds the FastExcel document to the template and a freshly deleted
 * output file. The path constructor and Write(path, ...) both call Open. Export then runs
 * InnerExport, which chains three stages: Prepare builds lazy per-channel queries and enumerators,
 * FillDataTest merges each reading with the alarm configuration and relay states in effect at that
 * time, and LineToExcel writes rows of 13 cells. The doc field is the shared state: Export needs
 * it open and closes it after InnerExport whether that succeeds or fails, so each export needs a
 * new Open.
 */
using FastExcel;
using Jalmenex.Base;
using Registrator.DAL.Db.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Registrator.DAL.Exporter
{
    public class FastExcelExporter : IDataExporter, IBaseExporter<IExportData>
    {
        /// <summary>
        /// Extension that Open appends when the given path has none; also reported through Type.
        /// </summary>
        public const string FileExt = "xls";

        /// <summary>
        /// When true, LineToExcel puts the column header row before each channel's data rows.
        /// </summary>
        public bool IsHeader { get; set; }
        /// <summary>
        /// Template workbook path that Open passes to FastExcel; it must be set before Open runs.
        /// </summary>
        public string TempaleFile { get; set; }
        public double OpenFileDuration { get; private set; }
        /// <summary>
        /// Seconds from the start of Export until InnerExport returns successfully, so it spans the
        /// prepare, line and Excel stages.
        /// </summary>
        public double DataTransformDuration { get; private set; }
        /// <summary>
        /// Seconds spent in Prepare; the per-channel queries are lazy, so this covers building
        /// them, not scanning the readings.
        /// </summary>
        public double DataPrepareDuration { get; private set; }
        /// <summary>
        /// Seconds spent turning readings into Line objects; it is rewritten after each channel but
        /// measured from the stage start, so it ends as the total.
        /// </summary>
        public double DataToLineDuration { get; private set; }
        /// <summary>
        /// Seconds spent writing every channel's worksheet into the document.
        /// </summary>
        public double LineDataToExcelDuration { get; private set; }
        /// <summary>
        /// Seconds taken by the Close call that ends a successful Export.
        /// </summary>
        public double SaveFileDuration { get; private set; }

        protected IRegistratorInfo RegistratorInfo { get; }

        /// <summary>
        /// Creates an exporter with no open document; Open or Write(path, ...) must run before
        /// Export.
        /// </summary>
        public FastExcelExporter(IRegistratorInfo registratorInfo, bool isHeader = true)
        {
            RegistratorInfo = registratorInfo;
            IsHeader = isHeader;
        }

        /// <summary>
        /// TempaleFile is assigned before Open because Open builds the document from it; the Open
        /// result is not returned, so IsClosed shows whether opening worked.
        /// </summary>
        public FastExcelExporter(IRegistratorInfo registratorInfo, string path, string tempaleFile, bool isHeader = true)
        {
            RegistratorInfo = registratorInfo;
            IsHeader = isHeader;
            TempaleFile = tempaleFile;
            Open(path);
        }

        /// <summary>
        /// The open FastExcel document; null means closed.
        /// </summary>
        private FastExcel.FastExcel doc = null;
        #region Интерфейс IBaseExporter

        public string FileName { get; set; }
        public string Type => FileExt;

        public bool IsClosed()
        {
            return doc == null;
        }

        public Result<bool, DALError> Open(string path = null)
        {
            try
            {
                // Path.HasExtension is false for null or a name without an extension, so "report"
                // becomes "report.xls" while "report.xlsx" is kept as given.
                FileName = Path.HasExtension(path) ? path : $"{path}.{Type}";
                var fi = new FileInfo(FileName);
                if(fi.Exists)
                {
                    fi.Delete();
                    // A new FileInfo is taken because FileInfo caches its Exists state from before
                    // the delete.
                    fi = new FileInfo(FileName);
                }

                // TempaleFile must be set before Open (the constructor that takes a path takes it
                // too); otherwise the error is returned as ExcelOpenError.
                doc = new FastExcel.FastExcel(new FileInfo(TempaleFile), fi);
                return new Result<bool, DALError>(true);
            }
            catch (Exception e)
            {
                // Any exception, for example from deleting a locked file, comes back as
                // ExcelOpenError with the exception message.
                return new Result<bool, DALError>(DALError.ExcelOpenError, e.Message);
            }
        }

        /// <summary>
        /// Disposes the document and clears the field; calling it when already closed does nothing
        /// and still reports success.
        /// </summary>
        public Result<bool, DALError> Close()
        {
            if (doc != null)
            {
                doc.Dispose();
                doc = null;
            }
            return new Result<bool, DALError>(true);
        }

        /// <summary>
        /// Timestamp that Export resets before each stage it measures.
        /// </summary>
        private DateTime testDataTime;
        /// <summary>
        /// Checks the data, then needs an already opened document; on success the result carries
        /// the output file length, cast to int. conf is not used here.
        /// </summary>
        public DALResult Export(IExportData data, IExportConf conf)
        {
            try
            {
                testDataTime = DateTime.Now;
                if (data == null || !data.IsValid)
                {
                    return new DALResult(DALError.DataError, "Не корректные данные");
                }

                if (IsClosed())
                {
                    return new DALResult(DALError.ExcelOpenError, "Файл не открыт");
                }

                // InnerExport turns its exceptions into an error result, so stage failures arrive
                // here rather than in the catch below.
                var result = InnerExport(data);
                if (result.IsError)
                {
                    // The document is closed on failure too, so the exporter needs a new Open
                    // before another export.
                    Close();
                    return result;
                }

                DataTransformDuration = (DateTime.Now - testDataTime).TotalSeconds;
                testDataTime = DateTime.Now;
                // Closing disposes the FastExcel document; that time is recorded as
                // SaveFileDuration, and the file length is read only afterwards.
                Close();
                SaveFileDuration = (DateTime.Now - testDataTime).TotalSeconds;
                testDataTime = DateTime.Now;
                return new DALResult((int)new FileInfo(FileName).Length);
            }
            catch (Exception e)
            {
                // Other exceptions, such as from reading the file length, become ExcelWriteError.
                return new DALResult(DALError.ExcelWriteError, e.Message);
            }
        }

        /// <summary>
        /// Записывает данные в заранее подготовленную темплейт
        /// </summary>
        /// <param name="path"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public DALResult Write(string path, IExportData data, IExportConf conf)
        {
            // Opens a new output at path and then runs Export, so the file is created, filled and
            // closed in one call.
            try
            {
                if (data == null || !data.IsValid)
                {
                    return new DALResult(DALError.ExcelWriteIncorrectDataError, "Данные на запись в файл не корректны");
                }

                // Open deletes any existing file at path; if it fails, its error is converted to a
                // DALResult and nothing is exported.
                var open = Open(path);
                if (open.IsError)
                {
                    return DALResult.ConvertErrorResult<bool>(open);
                }

                return Export(data, conf);
            }
            catch (Exception e)
            {
                Close();
                return new DALResult(DALError.ExcelWriteError, e.Message);
            }
        }

        public DALResult Write(Stream stream, IExportData data, IExportConf conf)
        {
            return new DALResult(DALError.ExcelWriteError, $"{nameof(Write)}(Stream stream, IExportData data");
        }
        #endregion

        /// <summary>
        /// Builds one SheetChannel per channel configuration, in ChannelConf order. The filters are
        /// lazy LINQ queries, so each channel's readings are found later by scanning data.Data
        /// again, and the enumerators made here can be consumed only once, by FillDataTest.
        /// </summary>
        private IList<SheetChannel> Prepare(IExportData data)
        {
            var prepStart = DateTime.Now;
            List<SheetChannel> channelData = new List<SheetChannel>();
            foreach (var conf in data.ChannelConf)
            {
                // Readings and data configurations are matched to the channel by conf.Id; dataConf
                // stays null when the export has no data configuration.
                var channel = new SheetChannel()
                {
                    channelConf = conf,
                    channelData = data.Data.Where(it => it.ChannelId == conf.Id),
                    dataConf = data.DataConf != null
                        ? data.DataConf.Where(it => it.ChannelId == conf.Id).GetEnumerator()
                        : null
                };
                // Relay state is prepared only when both relay configuration and relay readings
                // exist; otherwise relayConf and relayData stay null.
                if (data.RelayConf != null && data.RelayData != null)
                {
                    // Ordering by Number decides which relay fills the relay 1 to relay 4 columns.
                    channel.relayConf = data.RelayConf
                                            .Where(it => it.ChannelId == conf.Id)
                                            .OrderBy(it => it.Number)
                                            .ToArray();
                    if (channel.relayConf.Any())
                    {
                        var relayId = channel.relayConf.Select(it => it.Id).ToArray();
                        channel.relayData = new IEnumerator<IRelayData>[channel.relayConf.Length];
                        for (int i = 0; i < channel.relayConf.Length; i++)
                        {
                            // The id is copied into a local inside the loop so each deferred Where
                            // keeps its own relay id; capturing i would let every query see the
                            // final loop value when it runs later.
                            var rid = relayId[i];
                            channel.relayData[i] = data.RelayData.Where(it => it.RelayId == rid).GetEnumerator();
                        }
                    }
                }
                channelData.Add(channel);
            }
            DataPrepareDuration = (DateTime.Now - prepStart).TotalSeconds;
            return channelData;
        }

        /// <summary>
        /// Walks each channel's readings alongside its configuration and relay enumerators, forward
        /// only, so readings, configurations and relay records are expected in ascending DateTime
        /// order. Each reading uses the latest configuration and relay record whose DateTime is not
        /// after it, or the first one if all are later.
        /// </summary>
        private void FillDataTest(IList<SheetChannel> channelData)
        {
            var prepStart = DateTime.Now;
            foreach (var channel in channelData)
            {
                channel.lines = new List<Line>();
                // This MoveNext also positions the enumerator on the first configuration, which
                // both branches below read through Current.
                if (channel.dataConf != null && channel.dataConf.MoveNext())
                {
                    // Relay columns are filled only when the channel has relays; slots 0 to 3
                    // are read, and a missing slot or a relay with no records is left empty.
                    if (channel.relayConf != null && channel.relayData != null &&
                        channel.relayConf.Any() && channel.relayData.Any())
                    {
                        var relayCount = channel.relayData.Length;
                        var relayDataState = new IRelayData[relayCount];
                        var relayDataStateNext = new IRelayData[relayCount];

                        // Each source keeps two slots: the state in effect and the next candidate,
                        // which is null once the source is exhausted.
                        var dataConfigState = channel.dataConf.Current;
                        var dataConfigStateNext = channel.dataConf.MoveNext() ? channel.dataConf.Current : null;
                        // Each relay enumerator is primed with its first record as the current
                        // state and its second as the next; a relay with one record never
                        // advances, and one with none stays null.
                        for (int i = 0; i < relayCount; i++)
                        {
                            var rEnum = channel.relayData[i];
                            if (rEnum.MoveNext())
                            {
                                relayDataState[i] = rEnum.Current;
                            }
                            if (rEnum.MoveNext())
                            {
                                relayDataStateNext[i] = rEnum.Current;
                            }
                        }
                        foreach (var data in channel.channelData)
                        {
                            // Skips ahead past every configuration that has started by this
                            // reading. With configurations at 10 and 20, readings at 5 and 15 use
                            // the first and a reading at 25 uses the second.
                            while (dataConfigStateNext != null && data.DateTime >= dataConfigStateNext.DateTime)
                            {
                                dataConfigState = dataConfigStateNext;
                                dataConfigStateNext = channel.dataConf.MoveNext() ? channel.dataConf.Current : null;
                            }
                            for (int i = 0; i < relayDataState.Length; i++)
                            {
                                var state = relayDataStateNext[i];

                                // Same catch-up for each relay; once the next slot is null, the
                                // relay keeps its last record for all later readings.
                                while (state != null && data.DateTime >= state.DateTime)
                                {
                                    relayDataState[i] = state;
                                    var rEnum = channel.relayData[i];
                                    state = rEnum.MoveNext() ? rEnum.Current : null;
                                    relayDataStateNext[i] = state;
                                }
                            }

                            // data.DateTime is read as ticks and only the time of day is kept. An
                            // ErrorCode of 0 or below means no error: the value is written and the
                            // error left blank. A positive code replaces the value. Missing fields
                            // are null in this branch.
                            Line line = new Line()
                            {
                                dateTime = new DateTime(data.DateTime).ToString("HH:mm:ss"),
                                value = data.ErrorCode <= 0 ? data.Value.ToString() : null,
                                minAlarm = dataConfigState.AlarmMinLevel.ToString(),
                                maxAlarm = dataConfigState.AlarmMaxLevel.ToString(),
                                errorCode = data.ErrorCode <= 0 ? null : data.ErrorCode.ToString(),
                                //Реле 1
                                relay1Value = RelayValue(relayDataState, 0),
                                relay1ErrorCode = RelayErrorCode(relayDataState, 0),
                                //Реле 2
                                relay2Value = RelayValue(relayDataState, 1),
                                relay2ErrorCode = RelayErrorCode(relayDataState, 1),
                                //Реле 3
                                relay3Value = RelayValue(relayDataState, 2),
                                relay3ErrorCode = RelayErrorCode(relayDataState, 2),
                                //Реле 4
                                relay4Value = RelayValue(relayDataState, 3),
                                relay4ErrorCode = RelayErrorCode(relayDataState, 3),
                            };
                            channel.lines.Add(line);
                        }
                    }
                    else
                    {
                        // Same configuration walk as the relay branch, without relay columns;
                        // missing value or error text is an empty string here.
                        var dataConfigState = channel.dataConf.Current;
                        var dataConfigStateNext = channel.dataConf.MoveNext() ? channel.dataConf.Current : null;
                        foreach (var data in channel.channelData)
                        {
                            while (dataConfigStateNext != null && data.DateTime >= dataConfigStateNext.DateTime)
                            {
                                dataConfigState = dataConfigStateNext;
                                dataConfigStateNext = channel.dataConf.MoveNext() ? channel.dataConf.Current : null;
                            }

                            Line line = new Line()
                            {
                                dateTime = new DateTime(data.DateTime).ToString("HH:mm:ss"),
                                value = data.ErrorCode <= 0 ? data.Value.ToString() : "",
                                minAlarm = dataConfigState.AlarmMinLevel.ToString(),
                                maxAlarm = dataConfigState.AlarmMaxLevel.ToString(),
                                errorCode = data.ErrorCode <= 0 ? "" : data.ErrorCode.ToString(),
                            };
                            channel.lines.Add(line);
                        }
                    }
                }
                else
                {
                    // Without a data configuration only time, value and error code are filled;
                    // alarm and relay fields stay null.
                    foreach (var data in channel.channelData)
                    {
                        Line line = new Line()
                        {
                            dateTime = new DateTime(data.DateTime).ToString("HH:mm:ss"),
                            value = data.ErrorCode <= 0 ? data.Value.ToString() : "",
                            errorCode = data.ErrorCode <= 0 ? "" : data.ErrorCode.ToString(),
                        };
                        channel.lines.Add(line);
                    }
                }
                DataToLineDuration = (DateTime.Now - prepStart).TotalSeconds;
            }
        }

        /// <summary>
        /// Writes each channel's lines to its own worksheet, with the optional header row first;
        /// each row holds 13 cells in the column order of ConstructDataHeaderRow.
        /// </summary>
        private void LineToExcel(IList<SheetChannel> channelData)
        {
            var prepStart = DateTime.Now;
            foreach (var channel in channelData)
            {
                var sheet = new Worksheet();

                var rows = new List<Row>();
                if (IsHeader)
                {
                    rows.Add(ConstructDataHeaderRow());
                }
                foreach (var line in channel.lines)
                {
                    var cells = new List<Cell>();
                    cells.Add(new Cell(1, line.dateTime));
                    cells.Add(new Cell(2, line.value));
                    cells.Add(new Cell(3, line.minAlarm));
                    cells.Add(new Cell(4, line.maxAlarm));
                    cells.Add(new Cell(5, line.errorCode));

                    cells.Add(new Cell(6, line.relay1Value));
                    cells.Add(new Cell(7, line.relay1ErrorCode));
                    cells.Add(new Cell(8, line.relay2Value));
                    cells.Add(new Cell(9, line.relay2ErrorCode));
                    cells.Add(new Cell(10, line.relay3Value));
                    cells.Add(new Cell(11, line.relay3ErrorCode));
                    cells.Add(new Cell(12, line.relay4Value));
                    cells.Add(new Cell(13, line.relay4ErrorCode));

                    int lastCol = 13;

                    var row = new Row(lastCol, cells);
                    rows.Add(row);
                }
                sheet.Rows = rows;
                // The sheet number is the channel Id plus one, so Id 0 is written to sheet 1.
                doc.Write(sheet, channel.channelConf.Id + 1);

            }
            LineDataToExcelDuration = (DateTime.Now - prepStart).TotalSeconds;
        }

        /// <summary>
        /// Returns the relay value as text, or null when the slot is past the array, holds no
        /// record, or carries a positive error code.
        /// </summary>
        private static string RelayValue(IRelayData[] states, int i)
        {
            var s = i < states.Length ? states[i] : null;
            return s != null && s.ErrorCode <= 0 ? s.Value.ToString() : null;
        }

        /// <summary>
        /// Counterpart of RelayValue: a positive error code as text, otherwise null, so at most one
        /// of a relay's two cells is filled.
        /// </summary>
        private static string RelayErrorCode(IRelayData[] states, int i)
        {
            var s = i < states.Length ? states[i] : null;
            return s == null || s.ErrorCode <= 0 ? null : s.ErrorCode.ToString();
        }

        /// <summary>
        /// One output row as text, filled by FillDataTest and written column by column in
        /// LineToExcel.
        /// </summary>
        private class Line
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
        /// Per-channel working state: the lazy reading query, the configuration and relay
        /// enumerators that FillDataTest consumes, and the lines it produces. The enumerators can
        /// be walked only once, so Prepare builds a new set for each export.
        /// </summary>
        private class SheetChannel
        {
            internal IEnumerable<IChannelData> channelData;
            internal IChannelConfData channelConf;
            internal IEnumerator<IChannelDataConfData> dataConf;

            internal IRelayConfData[] relayConf;
            internal IEnumerator<IRelayData>[] relayData;

            internal List<Line> lines;
        }

        /// <summary>
        /// Runs the three stages in order, since each reads what the previous one stored in the
        /// SheetChannel list; any exception becomes ExcelWriteError, and success returns 1.
        /// </summary>
        private DALResult InnerExport(IExportData data)
        {
            try
            {
                IList<SheetChannel> channelData = Prepare(data);
                FillDataTest(channelData);
                LineToExcel(channelData);

                return new DALResult(1);
            }
            catch (Exception e)
            {
                return new DALResult(DALError.ExcelWriteError, e.Message);
            }
        }

        private Row ConstructInfoHeaderRow()
        {
            var cells = new List<Cell>();
            cells.Add(new Cell(1, "Дата"));
            cells.Add(new Cell(2, "Серийный номер"));
            cells.Add(new Cell(3, "МАС"));
            cells.Add(new Cell(4, "Версия ПО"));
            return new Row(4, cells);
        }

        /// <summary>
        /// Header titles in the same 13-column order that LineToExcel writes: time, value, alarm
        /// minimum and maximum, error, then four relay value and error pairs.
        /// </summary>
        private Row ConstructDataHeaderRow()
        {
            var cells = new List<Cell>();
            cells.Add(new Cell(1, "Дата\\время"));
            cells.Add(new Cell(2, "Значение"));
            cells.Add(new Cell(3, "Мин.Авар Значение"));
            cells.Add(new Cell(4, "Мак.Авар Значение"));
            cells.Add(new Cell(5, "Ошибка"));

            cells.Add(new Cell(6, "Реле 1"));
            cells.Add(new Cell(7, "Ошибка 1"));
            cells.Add(new Cell(8, "Реле 2"));
            cells.Add(new Cell(9, "Ошибка 2"));
            cells.Add(new Cell(10, "Реле 3"));
            cells.Add(new Cell(11, "Ошибка 3"));
            cells.Add(new Cell(12, "Реле 4"));
            cells.Add(new Cell(13, "Ошибка 4"));

            return new Row(13, cells);
        }

    }
}
