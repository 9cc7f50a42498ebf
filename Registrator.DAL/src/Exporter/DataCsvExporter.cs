/*
 * Turns exported measurement data into a semicolon-separated table with one row per time window of
 * under one second and a fixed block of columns per channel. Convert calls Prepare to group data,
 * configuration and relay records by channel. FillData or FillDataWithRelay then flattens them
 * into line records, each stamped with the configuration in force at its moment. The lines are
 * sorted by time and channel and handed to one of the row writers. The relay layout is chosen from
 * the first channel alone, and OptMode picks among the writers for the plain layout; each stage
 * stores its elapsed seconds in a duration property.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Jalmenex.Base.Extensions;
using Registrator.DAL.Db.Models;
using System.Linq;
using System.IO;

namespace Registrator.DAL.Exporter
{
    public class DataCsvExporter : BaseCsvExporter<IExportData>, IDataCsvExporter
    {
        /// <summary>
        /// One channel's reading at one timestamp in the plain layout; its four strings become the
        /// channel's four columns, and blank cells are written as a single space.
        /// </summary>
        private class Line
        {
            internal long dateTime;
            internal int channelId;
            internal string value;
            internal string errorCode;
            internal string minAlarm = " ";
            internal string maxAlarm = " ";
        }

        /// <summary>
        /// Same record for the relay layout, adding a value and an error column for each of four
        /// relay slots; relay fields that are not set stay a single space.
        /// </summary>
        private class LineWithRelay
        {
            internal long dateTime;
            internal int channelId;
            internal string value;
            internal string errorCode;
            internal string minAlarm = " ";
            internal string maxAlarm = " ";
            internal string relay1Value = " ";
            internal string relay1ErrorCode = " ";
            internal string relay2Value = " ";
            internal string relay2ErrorCode = " ";
            internal string relay3Value = " ";
            internal string relay3ErrorCode = " ";
            internal string relay4Value = " ";
            internal string relay4ErrorCode = " ";
        }

        /// <summary>
        /// Per-channel working set built by Prepare. channelData is a lazy filter over all data,
        /// while dataConf and relayData are live enumerators that the fill methods advance in step
        /// with time, so one pass uses up their state.
        /// </summary>
        private class SheetChannel
        {
            internal IEnumerable<IChannelData> channelData;
            internal IChannelConfData channelConf;
            internal IEnumerator<IChannelDataConfData> dataConf;
            internal IRelayConfData[] relayConf;
            /// <summary>
            /// One enumerator per relay, at the same index as its entry in relayConf.
            /// </summary>
            internal IEnumerator<IRelayData>[] relayData;
        }

        /// <summary>
        /// Filler for a channel with no record in the row: four blank cells, matching the four
        /// fields each Line writes.
        /// </summary>
        private const string empty = "; ; ; ; ";
        /// <summary>
        /// Twelve blank cells, matching the value, minimum, maximum and error fields plus the eight
        /// relay fields of a LineWithRelay.
        /// </summary>
        private const string emptyWithRelay = "; ; ; ; ; ; ; ; ; ; ; ; ";

        /// <summary>
        /// These four properties are overwritten during each Convert call and hold seconds measured
        /// with DateTime.Now.
        /// </summary>
        public double DataPrepareDuration { get; private set; }

        public double DataToLineDuration { get; private set; }

        public double SortedDuration { get; private set; }

        public double LineDataToCsvDuration { get; private set; }

        /// <summary>
        /// Selects the plain-layout writer in Convert: OptAll builds the whole output in memory via
        /// OptLineToCsv, OptLine and None go through LineToCsv with per-row joining or string
        /// concatenation, and OptBySize sizes the table to the supplied channel configuration. The
        /// relay layout ignores it.
        /// </summary>
        public enum OptimizeMode
        {
            None,
            OptLine,
            OptAll,
            OptBySize
        }

        public OptimizeMode OptMode { get; set; } = OptimizeMode.None;

        /// <summary>
        /// Defaults are three-digit precision, a header row and 32 channel column blocks, all
        /// handed to the base class.
        /// </summary>
        public DataCsvExporter(int precision = 3, bool isHeader = true, int maxChannelCount = 32) : base(precision, isHeader, maxChannelCount) { }
        public DataCsvExporter(string path, int precision = 3, bool isHeader = true, int maxChannelCount = 32) : base(path, precision, isHeader, maxChannelCount) { }

        /// <summary>
        /// Public entry points that forward unchanged to the inherited Write overloads for a file
        /// path or an open writer.
        /// </summary>
        public DALResult WriteEx(string path, IExportData data, ICsvExportConf conf)
        {
            return Write(path, data, conf);
        }

        public DALResult WriteEx(StreamWriter sw, IExportData data, ICsvExportConf conf)
        {
            return Write(sw, data, conf);
        }

        /// <summary>
        /// Returns DALResult(0) when there is no channel configuration at all, after writing only
        /// the header, and DALResult(1) otherwise, even if no data lines were produced.
        /// </summary>
        protected override DALResult Convert(StreamWriter sw, IExportData data)
        {

            var channelData = Prepare(data);
            if (!channelData.Any())
            {
                // The empty list makes LineToCsv stop right after the header, so the output still
                // carries the column titles when IsHeader is set.
                LineToCsv(sw, new List<Line>());
                return new DALResult(0);
            }

            // Orders by timestamp, then channel number, so records of one time window are adjacent
            // and channels within a row come in ascending order, which the gap-filling loops in
            // the writers depend on.
            Comparison<Line> comparer = (x, y) => x.dateTime < y.dateTime
                ? -1
                : x.dateTime > y.dateTime
                    ? 1
                    : x.channelId < y.channelId
                        ? -1
                        : x.channelId > y.channelId
                            ? 1
                            : 0;

            Comparison<LineWithRelay> comparerWithRelay = (x, y) => x.dateTime < y.dateTime
                ? -1
                : x.dateTime > y.dateTime
                    ? 1
                    : x.channelId < y.channelId
                        ? -1
                        : x.channelId > y.channelId
                            ? 1
                            : 0;

            // Only the first, lowest-numbered channel is checked: if it has relay configuration
            // and relay enumerators, every channel is written in the relay layout; otherwise every
            // channel uses the plain one.
            if (channelData[0].relayConf == null || channelData[0].relayData == null || !channelData[0].relayConf.Any() || !channelData[0].relayData.Any())
            {
                var lines = FillData(channelData);

                var d = DateTime.Now;
                // List.Sort is not stable, so records with the same timestamp and channel may come
                // out in either order.
                lines.Sort(comparer);
                SortedDuration = (DateTime.Now - d).TotalSeconds;

                // OptBySize passes the configuration so that the header and the column count
                // follow the configured channels instead of MaxChannelCount.
                if (OptMode == OptimizeMode.OptBySize)
                    LineToCsv(sw, lines, data.ChannelConf);
                else if (OptMode == OptimizeMode.OptAll)
                    OptLineToCsv(sw, lines);
                else
                    LineToCsv(sw, lines);

                return new DALResult(1);
            }
            else
            {
                var lines = FillDataWithRelay(channelData);

                var d = DateTime.Now;
                lines.Sort(comparerWithRelay);
                SortedDuration = (DateTime.Now - d).TotalSeconds;

                LineToCsv(sw, lines);

                return new DALResult(1);
            }
        }

        /// <summary>
        /// Builds one SheetChannel per channel configuration in ascending Number. Data and
        /// data-configuration records are matched by the channel's Number, relay configuration by
        /// its Id, and relay readings by each relay's Id. Only the relay configuration is
        /// enumerated here; the other filters run later against the source collections.
        /// </summary>
        private List<SheetChannel> Prepare(IExportData data)
        {
            var a = DateTime.Now;

            var list = new List<SheetChannel>();

            var orderedConf = data.ChannelConf.OrderBy(it => it.Number);

            foreach (var conf in orderedConf)
            {
                var sheet = new SheetChannel
                {
                    channelConf = conf,
                    channelData = data.Data.Where(it => it.ChannelId == conf.Number),
                    dataConf = data.DataConf?.Where(it => it.ChannelId == conf.Number).GetEnumerator()
                };

                if (data.RelayConf != null && data.RelayData != null)
                {
                    // Relays are ordered by Number, so index 0 to 3 maps to relay columns 1 to 4.
                    sheet.relayConf = data.RelayConf.Where(it => it.ChannelId == conf.Id).OrderBy(it => it.Number).ToArray();

                    if (sheet.relayConf.Any())
                    {
                        var relaysIds = sheet.relayConf.Select(it => it.Id).ToArray();
                        sheet.relayData = new IEnumerator<IRelayData>[sheet.relayConf.Length];
                        for (int i = 0; i < sheet.relayConf.Length; i++)
                        {
                            // Copied to a local so each lambda captures its own relay id instead
                            // of the shared loop variable i.
                            var relayId = relaysIds[i];
                            sheet.relayData[i] = data.RelayData.Where(it => it.RelayId == relayId).GetEnumerator();
                        }
                    }
                }
                list.Add(sheet);
            }
            DataPrepareDuration = (DateTime.Now - a).TotalSeconds;
            return list;
        }

        /// <summary>
        /// A Precision of -1 or lower means the default ToString; otherwise the inherited Precision
        /// goes to the ToPrecisionString extension.
        /// </summary>
        private string StringPrecision(double value)
        {
            return Precision <= -1 ? value.ToString() : value.ToPrecisionString(Precision);
        }

        /// <summary>
        /// Flattens each channel into Lines, skipping channels numbered above MaxChannelCount.
        /// Without configuration records the alarm cells stay blank. With them, the walk below
        /// assumes both data and configuration records arrive in ascending time order.
        /// </summary>
        private List<Line> FillData(IList<SheetChannel> channelData)
        {
            var lines = new List<Line>();
            var a = DateTime.Now;

            foreach (var item in channelData)
            {
                if (item.channelConf.Number > MaxChannelCount) continue;
                // MoveNext both tests for at least one configuration record and positions the
                // enumerator on the first, which the else branch reads as Current.
                if (item.dataConf == null || !item.dataConf.MoveNext())
                {
                    foreach (var dataItem in item.channelData)
                    {
                        lines.Add(new Line
                        {
                            dateTime = dataItem.DateTime,
                            channelId = item.channelConf.Number,
                            value = dataItem.ErrorCode > 0 ? " " : StringPrecision(dataItem.Value),
                            errorCode = dataItem.ErrorCode > 0 ? dataItem.ErrorCode.ToString() : " "
                        });
                    }
                }
                else
                {
                    // The first configuration applies even to records that are earlier than its
                    // own DateTime.
                    var currentConf = item.dataConf.Current;
                    // Keeps a one-record lookahead: nextConf takes over once a data record's time
                    // reaches its DateTime.
                    var nextConf = item.dataConf.MoveNext() ? item.dataConf.Current : null;
                    foreach (var dataItem in item.channelData)
                    {
                        if (nextConf != null)
                        {
                            // Advances past every configuration that starts at or before this
                            // record. Example: with configs at 0, 100 and 150 ticks, a record at
                            // 160 moves current to 150 and next to null, while a record at 50
                            // keeps the config at 0. The break stops once the lookahead runs out.
                            while (dataItem.DateTime >= nextConf.DateTime)
                            {
                                currentConf = nextConf;
                                nextConf = item.dataConf.MoveNext() ? item.dataConf.Current : null;
                                if (nextConf == null) break;
                            }
                        }
                        // The bit tested by GetBit(1) gates the minimum alarm level and the one
                        // tested by GetBit(0) gates the maximum; an unset bit leaves the cell
                        // blank.
                        var flag = currentConf.EnableAlarmWarning;

                        lines.Add(new Line
                        {
                            dateTime = dataItem.DateTime,
                            channelId = item.channelConf.Number,
                            value = dataItem.ErrorCode > 0 ? " " : StringPrecision(dataItem.Value),
                            minAlarm = flag.GetBit(1) ? StringPrecision(currentConf.AlarmMinLevel) : " ",
                            maxAlarm = flag.GetBit(0) ? StringPrecision(currentConf.AlarmMaxLevel) : " ",
                            errorCode = dataItem.ErrorCode > 0 ? dataItem.ErrorCode.ToString() : " "
                        });
                    }
                }
                // Set after each channel but measured from one start time, so it ends up holding
                // the total for all channels.
                DataToLineDuration = (DateTime.Now - a).TotalSeconds;
            }
            return lines;
        }

        /// <summary>
        /// Same flattening as FillData for the relay layout, with three cases per channel. With no
        /// configuration records, only value and error are filled, even if relays exist. With
        /// configuration but no relays, the alarm cells are filled as in FillData. With
        /// configuration plus relays, each relay also keeps its own current and lookahead reading.
        /// </summary>
        private List<LineWithRelay> FillDataWithRelay(IList<SheetChannel> channelData)
        {
            var lines = new List<LineWithRelay>();
            var a = DateTime.Now;

            foreach (var item in channelData)
            {
                if (item.channelConf.Number > MaxChannelCount) continue;

                if (item.dataConf == null || !item.dataConf.MoveNext())
                {

                    foreach (var dataItem in item.channelData)
                    {
                        lines.Add(
                            new LineWithRelay
                            {
                                dateTime = dataItem.DateTime,
                                channelId = item.channelConf.Number,
                                value = dataItem.ErrorCode > 0 ? " " : StringPrecision(dataItem.Value),
                                errorCode = dataItem.ErrorCode > 0 ? dataItem.ErrorCode.ToString() : " ",
                            });
                    }
                }
                else if (item.relayConf == null || item.relayData == null || !item.relayConf.Any() || !item.relayData.Any())
                {
                    var currentConf = item.dataConf.Current;
                    var nextConf = item.dataConf.MoveNext() ? item.dataConf.Current : null;

                    foreach (var dataItem in item.channelData)
                    {
                        if (nextConf != null)
                            while (dataItem.DateTime >= nextConf.DateTime)
                            {
                                currentConf = nextConf;
                                nextConf = item.dataConf.MoveNext() ? item.dataConf.Current : null;
                                if (nextConf == null) break;
                            }
                        var flag = currentConf.EnableAlarmWarning;

                        lines.Add(
                            new LineWithRelay
                            {
                                dateTime = dataItem.DateTime,
                                channelId = item.channelConf.Number,
                                value = dataItem.ErrorCode > 0 ? " " : StringPrecision(dataItem.Value),
                                minAlarm = flag.GetBit(1) ? StringPrecision(currentConf.AlarmMinLevel) : " ",
                                maxAlarm = flag.GetBit(0) ? StringPrecision(currentConf.AlarmMaxLevel) : " ",
                                errorCode = dataItem.ErrorCode > 0 ? dataItem.ErrorCode.ToString() : " ",
                            });
                    }
                }
                else
                {
                    // nextRelayDataArray holds one lookahead reading per relay, parallel to
                    // relayData.
                    var relaysCount = item.relayData.Length;
                    var currentRelayDataArray = new IRelayData[Math.Max(relaysCount, 4)];
                    var nextRelayDataArray = new IRelayData[relaysCount];
                    // currentRelayConfData and nextRelayConfData hold the channel's data
                    // configuration records from dataConf and are walked exactly as in FillData.
                    var currentRelayConfData = item.dataConf.Current;
                    var nextRelayConfData = item.dataConf.MoveNext() ? item.dataConf.Current : null;
                    // Preloads each relay's first reading as current and its second as lookahead,
                    // so the first reading is also shown for data records earlier than it. A relay
                    // with a single reading keeps it for the whole channel; one with none leaves
                    // its slot null.
                    for (int i = 0; i < relaysCount; i++)
                    {
                        var enumerator = item.relayData[i];
                        if (enumerator.MoveNext())
                            currentRelayDataArray[i] = enumerator.Current;
                        if (enumerator.MoveNext())
                            nextRelayDataArray[i] = enumerator.Current;
                    }

                    foreach (var dataItem in item.channelData)
                    {
                        if (nextRelayConfData != null)
                            while (dataItem.DateTime >= nextRelayConfData.DateTime)
                            {
                                currentRelayConfData = nextRelayConfData;
                                nextRelayConfData = item.dataConf.MoveNext() ? item.dataConf.Current : null;
                                if (nextRelayConfData == null) break;
                            }

                        // Each relay advances independently by the same rule as the configuration
                        // walk, so a row shows the latest reading whose time the data record has
                        // reached.
                        for (int i = 0; i < relaysCount; i++)
                        {
                            var nextRelayData = nextRelayDataArray[i];

                            if (nextRelayData != null)
                                while (dataItem.DateTime >= nextRelayData.DateTime)
                                {
                                    currentRelayDataArray[i] = nextRelayData;
                                    var enumerator = item.relayData[i];
                                    nextRelayData = enumerator.MoveNext() ? enumerator.Current : null;
                                    // Writing the lookahead back keeps the array in step with the
                                    // enumerator for the next data record.
                                    nextRelayDataArray[i] = nextRelayData;

                                    if (nextRelayData == null) break;
                                }

                        }

                        var flag = currentRelayConfData.EnableAlarmWarning;
                        // Exactly four relay slots are read; the array always holds at least four.
                        // A missing relay or a relay with no readings leaves a null slot, which is
                        // written as blank columns below.
                        var relay1 = currentRelayDataArray[0];
                        var relay2 = currentRelayDataArray[1];
                        var relay3 = currentRelayDataArray[2];
                        var relay4 = currentRelayDataArray[3];

                        lines.Add(new LineWithRelay
                        {
                            dateTime = dataItem.DateTime,
                            channelId = item.channelConf.Number,
                            value = dataItem.ErrorCode > 0 ? " " : StringPrecision(dataItem.Value),
                            minAlarm = flag.GetBit(1) ? StringPrecision(currentRelayConfData.AlarmMinLevel) : " ",
                            maxAlarm = flag.GetBit(0) ? StringPrecision(currentRelayConfData.AlarmMaxLevel) : " ",
                            errorCode = dataItem.ErrorCode > 0 ? dataItem.ErrorCode.ToString() : " ",
                            relay1Value = relay1 != null && relay1.ErrorCode == 0 ? StringPrecision(relay1.Value) : " ",
                            relay1ErrorCode = relay1 != null && relay1.ErrorCode != 0 ? relay1.ErrorCode.ToString() : " ",
                            relay2Value = relay2 != null && relay2.ErrorCode == 0 ? StringPrecision(relay2.Value) : " ",
                            relay2ErrorCode = relay2 != null && relay2.ErrorCode != 0 ? relay2.ErrorCode.ToString() : " ",
                            relay3Value = relay3 != null && relay3.ErrorCode == 0 ? StringPrecision(relay3.Value) : " ",
                            relay3ErrorCode = relay3 != null && relay3.ErrorCode != 0 ? relay3.ErrorCode.ToString() : " ",
                            relay4Value = relay4 != null && relay4.ErrorCode == 0 ? StringPrecision(relay4.Value) : " ",
                            relay4ErrorCode = relay4 != null && relay4.ErrorCode != 0 ? relay4.ErrorCode.ToString() : " "
                        });
                    }
                }
                DataToLineDuration = (DateTime.Now - a).TotalSeconds;
            }

            return lines;
        }

        /// <summary>
        /// Builds the whole table, header included, as a list of fragments that is joined once and
        /// written as UTF-8 bytes to the writer's BaseStream rather than through the writer. Rows
        /// span less than one second and carry MaxChannelCount channel blocks, and the last row has
        /// no line break after it.
        /// </summary>
        private void OptLineToCsv(StreamWriter sw, List<Line> lines)
        {
            var start = DateTime.Now;
            var list = new List<string>();

            if (IsHeader)
            {
                list.Add(ConstructDataHeaderRow(1));
                for (int i = 2; i <= MaxChannelCount; i++)
                    list.Add(ConstructDataHeaderRow(i));
                list.Add(";");
                list.Add(Environment.NewLine);
            }

            // With no lines, only the header is written, if there is one, and
            // LineDataToCsvDuration keeps its previous value.
            if (!lines.Any())
            {
                if (list.Any())
                {
                    string str = string.Join(string.Empty, list);
                    byte[] bytes = Encoding.UTF8.GetBytes(str);
                    sw.BaseStream.Write(bytes, 0, bytes.Length);
                }
                return;
            }

            long dateTime = lines.First().dateTime;

            // channelId2 is the next channel column to fill, starting at 1.
            int channelId2 = 1;
            string text = new DateTime(dateTime).ToTimeString();
            list.Add(text);

            foreach (Line current in lines)
            {
                // 10,000,000 ticks is one second, so a record at least one second after the row's
                // first timestamp closes the row. With a row at T, a record at T+0.9 s joins it
                // and one at T+1 s starts a new row. The rest of the closed row is padded to
                // MaxChannelCount blocks.
                if (dateTime <= current.dateTime - 10000000L)
                {
                    for (; channelId2 <= MaxChannelCount; channelId2++)
                    {
                        list.Add(empty);
                    }
                    list.Add(";");
                    list.Add(Environment.NewLine);

                    dateTime = current.dateTime;
                    text = new DateTime(dateTime).ToTimeString();
                    list.Add(text);
                    channelId2 = 1;
                }
                // Pads the channels between the last written column and this record's channel; for
                // example, at column 2 a record for channel 5 adds three empty blocks.
                while (channelId2 < current.channelId)
                {
                    list.Add(empty);
                    channelId2++;
                }
                // Each block starts with its own separator, so value, minimum, maximum and error
                // take four fields.
                list.Add(";" + current.value + ";" + current.minAlarm + ";" + current.maxAlarm + ";" + current.errorCode);
                channelId2++;
            }
            for (; channelId2 <= MaxChannelCount; channelId2++)
            {
                list.Add(empty);
            }
            list.Add(";");
            string @string = string.Join(string.Empty, list);
            byte[] bytes2 = Encoding.UTF8.GetBytes(@string);
            sw.BaseStream.Write(bytes2, 0, bytes2.Length);

            LineDataToCsvDuration = (DateTime.Now - start).TotalSeconds;
        }

        /// <summary>
        /// Writes the plain layout through the StreamWriter, one WriteLine per row. Without
        /// channelConfData the table has MaxChannelCount channel blocks. With it (OptBySize), the
        /// header lists the configured channel numbers and rows are padded to the configuration
        /// count. A header is written even when there are no lines.
        /// </summary>
        private void LineToCsv(StreamWriter sw, List<Line> lines, IEnumerable<IChannelConfData> channelConfData = null)
        {
            var a = DateTime.Now;

            // This is the count of configurations, not the highest channel number; with
            // configurations numbered 1, 2 and 5, rows are padded to three blocks.
            int channelNumber = channelConfData == null ? MaxChannelCount : channelConfData.Count();

            if (IsHeader)
            {
                if (channelConfData != null)
                {
                    string header = "";
                    foreach (var item in channelConfData)
                        header += ConstructDataHeaderRow(item.Number);
                    header += ";";
                    sw.WriteLine(header);
                }
                else
                {
                    string header = ConstructDataHeaderRow(1);
                    for (int i = 2; i <= channelNumber; i++)
                        header += ConstructDataHeaderRow(i);
                    header += ";";
                    sw.WriteLine(header);
                }
            }

            if (!lines.Any())
                return;

            long dateTime = lines.First().dateTime;

            int channelNumberCounter = 1;
            // OptLine collects a row's fragments in a list and joins them once per row; the other
            // modes grow one string by concatenation.
            if (OptMode == OptimizeMode.OptLine)
            {
                var text = new DateTime(dateTime).ToTimeString();
                var list = new List<string> { text };
                foreach (var item in lines)
                {
                    // This test is the inverse of the <= test in the other branch: both keep a
                    // record in the current row only while it is less than one second after the
                    // row start.
                    if (dateTime > item.dateTime - 10000000L)
                    {
                        while (channelNumberCounter < item.channelId)
                        {
                            list.Add(empty);
                            channelNumberCounter++;
                        }

                        list.Add(";" + item.value + ";" + item.minAlarm + ";" + item.maxAlarm + ";" + item.errorCode);
                        channelNumberCounter++;
                        continue;
                    }

                    // Closes the row by padding it to channelNumber blocks and writing it, then
                    // opens a new row for this record with the same gap filling.
                    for (; channelNumberCounter <= channelNumber; channelNumberCounter++)
                        list.Add(empty);

                    list.Add(";");

                    sw.WriteLine(string.Join(string.Empty, list));
                    list.Clear();

                    dateTime = item.dateTime;
                    text = new DateTime(dateTime).ToTimeString();
                    list.Add(text);
                    channelNumberCounter = 1;

                    while (channelNumberCounter < item.channelId)
                    {
                        list.Add(empty);
                        channelNumberCounter++;
                    }

                    list.Add(";" + item.value + ";" + item.minAlarm + ";" + item.maxAlarm + ";" + item.errorCode);
                    channelNumberCounter++;
                }
                // Flushes the final row, which holds at least one record here because lines is not
                // empty.
                for (; channelNumberCounter <= channelNumber; channelNumberCounter++)
                    list.Add(empty);
                list.Add(";");

                sw.WriteLine(string.Join(string.Empty, list));
                list.Clear();
            }
            else
            {
                var text = new DateTime(dateTime).ToTimeString();
                foreach (var item in lines)
                {
                    if (dateTime <= item.dateTime - 10000000L)
                    {
                        for (; channelNumberCounter <= channelNumber; channelNumberCounter++)
                            text += empty;

                        text += ";";
                        sw.WriteLine(text);

                        dateTime = item.dateTime;
                        text = new DateTime(dateTime).ToTimeString();
                        channelNumberCounter = 1;
                    }
                    // OptBySize skips gap filling, so blocks are written in record order and a
                    // channel missing from a row moves later channels one block to the left; the
                    // trailing padding then fills up to the configuration count.
                    if (OptMode != OptimizeMode.OptBySize)
                        while (channelNumberCounter < item.channelId)
                        {
                            text += empty;
                            channelNumberCounter++;
                        }

                    text += ";" + item.value + ";" + item.minAlarm + ";" + item.maxAlarm + ";" + item.errorCode;
                    channelNumberCounter++;
                }

                if (!string.IsNullOrEmpty(text))
                {
                    for (; channelNumberCounter <= channelNumber; channelNumberCounter++)
                        text += empty;

                    text += ";";
                    sw.WriteLine(text);
                }
            }
            LineDataToCsvDuration = (DateTime.Now - a).TotalSeconds;
        }

        /// <summary>
        /// Writes the relay layout with twelve fields per channel block and MaxChannelCount blocks
        /// per row. Unlike the plain writer, it writes nothing, not even the header, when there are
        /// no lines.
        /// </summary>
        private void LineToCsv(StreamWriter sw, List<LineWithRelay> lines)
        {
            if (!lines.Any()) return;

            var a = DateTime.Now;

            if (IsHeader)
            {
                string header = ConstructDataHeaderRowWithRelay(1);
                for (int i = 2; i <= MaxChannelCount; i++)
                    header += ConstructDataHeaderRowWithRelay(i);
                header += ";";
                sw.WriteLine(header);
            }

            long dateTime = lines.First().dateTime;

            int channelNumber = 1;
            string text = new DateTime(dateTime).ToTimeString();
            foreach (var item in lines)
            {
                // Uses > like the other writers, so a record exactly one second after the row
                // start begins a new row in the relay layout.
                if (dateTime > item.dateTime - 10000000L)
                {
                    while (channelNumber < item.channelId)
                    {
                        text += emptyWithRelay;
                        channelNumber++;
                    }

                    text += ";" + item.value + ";" + item.minAlarm + ";" + item.maxAlarm + ";" + item.errorCode
                        + ";" + item.relay1Value + ";" + item.relay1ErrorCode
                        + ";" + item.relay2Value + ";" + item.relay2ErrorCode
                        + ";" + item.relay3Value + ";" + item.relay3ErrorCode
                        + ";" + item.relay4Value + ";" + item.relay4ErrorCode;
                    channelNumber++;
                    continue;
                }

                // Closes the row with emptyWithRelay padding, then starts the next row from this
                // record with the same gap filling.
                for (; channelNumber <= MaxChannelCount; channelNumber++)
                    text += emptyWithRelay;

                text += ";";

                sw.WriteLine(text);

                dateTime = item.dateTime;
                text = new DateTime(dateTime).ToTimeString();
                channelNumber = 1;

                while (channelNumber < item.channelId)
                {
                    text += emptyWithRelay;
                    channelNumber++;
                }

                text += ";" + item.value + ";" + item.minAlarm + ";" + item.maxAlarm + ";" + item.errorCode
                    + ";" + item.relay1Value + ";" + item.relay1ErrorCode
                    + ";" + item.relay2Value + ";" + item.relay2ErrorCode
                    + ";" + item.relay3Value + ";" + item.relay3ErrorCode
                    + ";" + item.relay4Value + ";" + item.relay4ErrorCode;
                channelNumber++;
            }

            if (!string.IsNullOrEmpty(text))
            {
                for (; channelNumber <= MaxChannelCount; channelNumber++)
                    text += emptyWithRelay;
                text += ";";
                sw.WriteLine(text);
            }
            LineDataToCsvDuration = (DateTime.Now - a).TotalSeconds;
        }

        /// <summary>
        /// Header fragment for one channel block. Channel 1 or below also gets the date/time column
        /// title, and other channels start with a separator so the fragments join into one header
        /// line. Every title carries the channel number; for example, channel 3 yields four titles
        /// ending in 3.
        /// </summary>
        private string ConstructDataHeaderRow(int channelId)
        {
            if (channelId <= 1)
                return string.Format("Дата\\время;Значение канала {0};Мин.Авар.{0};Макc.Авар.{0};Ошибка {0}", channelId);
            return string.Format(";Значение канала {0};Мин.Авар.{0};Макc.Авар.{0};Ошибка {0}", channelId);
        }

        /// <summary>
        /// Relay variant: adds value and error titles for relays 1 to 4 after the four channel
        /// titles, twelve per block to match emptyWithRelay.
        /// </summary>
        private string ConstructDataHeaderRowWithRelay(int channelId)
        {
            if (channelId <= 1)
                return string.Format("Дата\\время;Значение канала {0};Мин.Авар.{0};Макc.Авар.{0};Ошибка {0};Реле 1.{0};Ошибка 1.{0};Реле 2.{0};Ошибка 2.{0};Реле 3.{0};Ошибка 3.{0};Реле 4.{0};Ошибка 4.{0}", channelId);
            return string.Format(";Значение канала {0};Мин.Авар.{0};Макc.Авар.{0};Ошибка {0};Реле 1.{0};Ошибка 1.{0};Реле 2.{0};Ошибка 2.{0};Реле 3.{0};Ошибка 3.{0};Реле 4.{0};Ошибка 4.{0}", channelId);
        }
    }
}
