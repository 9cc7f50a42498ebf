/*
 * Parses semicolon-separated rows of time-stamped channel readings into ChannelData entries, plus
 * ChannelDataConfData entries that record alarm threshold changes. Each row holds an HH:mm:ss
 * time, four cells per channel (value, minimum alarm, maximum alarm, error code) and one final
 * cell, and times are added to the date held by BaseCsvImporter. An optional header row fixes the
 * number of channels and, in OptBySize mode, supplies the channel ids. Progress is reported by the
 * UTF-8 byte length of each line, and cancellation is checked before each row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Jalmenex.Base;
using Jalmenex.Base.Extensions;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Importer
{
    public sealed class DataCsvImporter :
        BaseCsvImporter<IImportData>,
        IDataCsvImporter
    {
        /// <summary>
        /// Parse only distinguishes OptBySize; None, OptLine and OptAll are read the same way, with
        /// channel ids numbered 1, 2, 3 from the first block.
        /// </summary>
        public enum OptimizeMode
        {
            /// <summary>Без оптимизации</summary>
            None = 0,
            /// <summary>Оптимизация по строке данных</summary>
            OptLine = 1,
            /// <summary>Оптимизация по всему файлу</summary>
            OptAll = 2,
            /// <summary>Оптимизация по записанному размеру данных. В этой версии файлов оптимизации данных нет</summary>
            OptBySize = 3
        }

        /// <summary>Режим оптимизации записи данных</summary>
        public OptimizeMode OptMode { get; set; }

        /// <summary>
        /// Every constructor leaves OptMode at None; set it to OptBySize afterwards for files whose
        /// header carries the channel ids.
        /// </summary>
        public DataCsvImporter(
           bool isHeader = true) : base(isHeader)
        {
            // по умолчанию запись без оптимизации для старых consumer
            OptMode = OptimizeMode.None;
        }

        public DataCsvImporter(
           DateTime date,
            bool isHeader = true) : base(date, isHeader)
        {
            // по умолчанию запись без оптимизации для старых consumer
            OptMode = OptimizeMode.None;
        }

        public DataCsvImporter(
            IProgress<int> progress,
            bool isHeader = true) : base(progress, isHeader)
        {
            // по умолчанию запись без оптимизации для старых consumer
            OptMode = OptimizeMode.None;
        }

        public DataCsvImporter(
            IProgress<int> progress,
            DateTime date,
            bool isHeader = true) : base(progress, date, isHeader)
        {
            // по умолчанию запись без оптимизации для старых consumer
            OptMode = OptimizeMode.None;
        }

        protected override Result<IImportData, DALError> Parse(
            StreamReader streamReader,
            CancellationToken token)
        {
            var invariantCulture = CultureInfo.InvariantCulture;
            string format = "HH:mm:ss";

            List<IChannelData> data = new List<IChannelData>();
            List<IChannelDataConfData> dataConf = new List<IChannelDataConfData>();

            // One cached configuration entry per channel block, sized from the header or, without
            // one, from the first data row.
            ChannelDataConfData[] cachedDataConf = null;
            if (token.IsCancellationRequested)
                return new Result<IImportData, DALError>(DALError.Cancel, string.Empty);

            //если включен режим оптимизации по размеру, то в первой строке
            //сохранен размер данных в канале, в следующих строках записан 0
            List<int> lengthData = new List<int>();
            if (IsHeader && !streamReader.EndOfStream)
            {
                string line = streamReader.ReadLine();
                string[] data0 = line.Split(';');

                if (!data0.Any())
                    return new Result<IImportData, DALError>(DALError.CsvReadIncorrectDataError, "Не корректные данные: отсутствуют заголовки");

                var dLength = data0.Length;
                // The column count must be 2 + 4n: the time column, four per channel and one final
                // cell. So 6 columns give one channel, 10 give two, and 8 is rejected.
                if ((dLength - 2) % 4 != 0) // 8 элементов: 4 для первого канала, (2 * 4 + 2) для каждого последующего. Формула для проверки корректности заголовков.
                    return new Result<IImportData, DALError>(DALError.CsvReadIncorrectDataError, "Не корректные данные: число колонок не соответствует выражение ((len - 2) % 4 == 0, где len - число колонок");

                cachedDataConf = new ChannelDataConfData[(dLength - 2) / 4];

                var bLine = System.Text.Encoding.UTF8.GetBytes(line);
                Report(bLine.Length);

                if (OptMode == OptimizeMode.OptBySize)
                {
                    int countChannel = (dLength - 2) / 4;

                    //в первых четырех элементах записаны данные для первого канала,
                    //в следующих восьми для второго и далее на четвертый
                    for (int channelIndex = 0; channelIndex < countChannel; channelIndex++)
                    {
                        // In OptBySize mode the first cell of each header block must end in an
                        // integer after its last space, so a cell ending in " 7" gives 7. A cell
                        // with no space is parsed whole, and a non-numeric tail makes int.Parse
                        // throw.
                        var channelLength = data0[1 + 4 * channelIndex];
                        var space = channelLength.LastIndexOf(' ');

                        channelLength = channelLength.Substring(space + 1);
                        lengthData.Add(int.Parse(channelLength));
                    }
                }
            }

            while (!streamReader.EndOfStream)
            {
                if (token.IsCancellationRequested)
                    return new Result<IImportData, DALError>(DALError.Cancel, string.Empty);

                string line = streamReader.ReadLine();
                string[] sData = line.Split(';');

                if (!sData.Any())
                {
                    var bLine = System.Text.Encoding.UTF8.GetBytes(line);
                    Report(bLine.Length);
                    continue;
                }

                // Only the time of day is used, so "01:02:03" becomes the base date plus 3723
                // seconds; a time not matching HH:mm:ss makes ParseExact throw.
                var time = DateTime.ParseExact(sData[0], format, invariantCulture);

                var d = this.date.AddSeconds(time.Hour * 3600 + time.Minute * 60 + time.Second);
                long ticks = d.Ticks;

                int dLength = sData.Length;
                if ((dLength - 2) % 4 != 0) // 8 элементов: 4 для первого канала, (2 * 4 + 2) для каждого последующего. Формула для проверки корректности заголовков.
                    return new Result<IImportData, DALError>(DALError.CsvReadIncorrectDataError, "Не корректные данные: число колонок не соответствует выражение ((len - 2) % 4 == 0, где len - число колонок");

                if (cachedDataConf == null)
                    cachedDataConf = new ChannelDataConfData[(dLength - 2) / 4];

                // устанавливаем номер канала
                byte channelId = (byte)(OptMode == OptimizeMode.OptBySize ? lengthData[0] : 1);

                int count = 0;
                // i points at the value cell of each block, 1, 5, 9 and so on, and (i - 1) / 4
                // gives the block number used to index the cache.
                for (int i = 1; i < dLength - 1; i += /*количество паметров в канале*/4)
                {
                    var parsedData = Parse(sData, ticks, channelId, i);

                    // The id moves on before the empty check below, so a blank block still uses up
                    // its id and later blocks keep theirs. In OptBySize the next id is
                    // lengthData[i / 4 + 1], so after i = 1 it is entry 1, after i = 5 entry 2,
                    // and the last block leaves the id unchanged.
                    if (OptMode == OptimizeMode.OptBySize)
                    {
                        if (i / 4 + 1 < lengthData.Count)
                            channelId = (byte)lengthData[i / 4 + 1];
                    }
                    else
                        ++channelId;

                    // A block with neither a value nor an error code adds neither data nor
                    // configuration.
                    if (parsedData == null)
                        continue;

                    IChannelData cd = new ChannelData()
                    {
                        ChannelId = parsedData.channelId,
                        DateTime = parsedData.dateTime,
                        Value = parsedData.value,
                        ErrorCode = parsedData.errorCode
                    };

                    data.Add(cd);

                    // The cache slot is taken from the channel's column position, so a blank
                    // channel does not shift the slots of later channels.
                    var chl = cachedDataConf[(i - 1) / 4];
                    // Only the alarm levels and flag are compared, since the rows carry no warning
                    // levels; a new entry replaces the block's cache slot and is dated at this
                    // row.
                    if (chl == null ||
                        chl.AlarmMinLevel.IsEqual(parsedData.minAlarm) == false ||
                        chl.AlarmMaxLevel.IsEqual(parsedData.maxAlarm) == false ||
                        chl.EnableAlarmWarning != parsedData.enableAlarmWarning)
                    {
                        chl = new ChannelDataConfData()
                        {
                            ChannelId = parsedData.channelId,
                            DateTime = parsedData.dateTime,
                            AlarmMinLevel = parsedData.minAlarm,
                            AlarmMaxLevel = parsedData.maxAlarm,
                            EnableAlarmWarning = (byte)parsedData.enableAlarmWarning
                        };
                        dataConf.Add(chl);
                        cachedDataConf[(i - 1) / 4] = chl;
                    }
                    ++count;
                }

                var bLine2 = System.Text.Encoding.UTF8.GetBytes(line);
                // The line terminator is not included in the byte count.
                Report(bLine2.Length);
            }
            return new Result<IImportData, DALError>(
                new ImportData(null,
                    data,
                    dataConf));
        }

        /// <summary>
        /// Reads one block starting at its value cell and returns null only when both the value and
        /// error-code cells are blank, so thresholds alone do not make a record; blank cells leave
        /// their fields at 0.
        /// </summary>
        private LineCell Parse(
            string[] sdata,
            long ticks,
            byte channelId,
            int i)
        {
            LineCell lc = new LineCell()
            {
                dateTime = ticks,
                channelId = channelId,
            };

            var invariantCulture = CultureInfo.InvariantCulture;

            bool isEmpty = true;
            string data = sdata[i];

            if (!string.IsNullOrWhiteSpace(data))
            {
                // Doubles use the invariant culture, so a decimal point, not a comma, is expected;
                // cells "1.5", "", "10", "" give value 1.5, error code 0, max alarm 10 and flag 1.
                lc.value = double.Parse(data, invariantCulture);
                isEmpty = false;
            }

            string errorCode = sdata[i + 3];
            if (!string.IsNullOrWhiteSpace(errorCode))
            {
                lc.errorCode = short.Parse(errorCode);
                isEmpty = false;
            }

            data = sdata[i + 1];

            if (!string.IsNullOrWhiteSpace(data))
            {
                lc.minAlarm = double.Parse(data, invariantCulture);
                // Flag bits are 2 for a minimum alarm and 1 for a maximum, so both give 3.
                lc.enableAlarmWarning = 2;
            }

            data = sdata[i + 2];

            if (!string.IsNullOrWhiteSpace(data))
            {
                lc.maxAlarm = double.Parse(data, invariantCulture);
                lc.enableAlarmWarning |= 1;
            }

            return isEmpty ? null : lc;
        }

        /// <summary>
        /// Holds one block's parsed cells for one row; fields not filled from the row keep their
        /// default of 0.
        /// </summary>
        private class LineCell
        {
            internal long dateTime;
            internal byte channelId;

            internal double value;

            internal int enableAlarmWarning;
            internal double minAlarm;
            internal double maxAlarm;

            internal short errorCode;
        }
    }
}
