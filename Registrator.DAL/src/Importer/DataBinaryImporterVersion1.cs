/*
 * Decodes the oldest binary layout: a channel count byte, then for each channel an id byte, a
 * two-byte record count and that many records. Each record holds a timestamp, an error code and an
 * optional value, minimum alarm and maximum alarm. Records become ChannelData entries, and a
 * ChannelDataConfData entry is added only when a channel's alarm levels or enable flags change.
 * Both lists are shared across all channels and returned together, while each step's byte count
 * goes to the caller's Report.
 */
using Jalmenex.Base;
using Jalmenex.Base.Extensions;
using Registrator.DAL.Db.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Registrator.DAL.Importer
{
    internal class DataBinaryImporterVersion1 :
        IDataBinaryVersionImporter
    {
        public Result<IImportData, DALError> Read(
            IDataImporterProgressor progress,
            BinaryReader binaryReader,
            CancellationToken token)
        {
            try
            {
                List<IChannelData> datas = new List<IChannelData>();
                List<IChannelDataConfData> datasConf = new List<IChannelDataConfData>();

                // A count of 0 yields an empty, successful result after reporting the single byte
                // read.
                byte channels = binaryReader.ReadByte();

                if (channels == 0)
                {
                    progress?.Report(1);
                    return new Result<IImportData, DALError>(
                        new ImportData(
                            null,
                            datas,
                            datasConf));
                }

                for (int channelIndex = 0; channelIndex < channels; channelIndex++)
                {
                    var res = ReadChannel(
                        progress,
                       channelIndex,
                        binaryReader,
                        datas,
                        datasConf,
                        token);

                    // Only an error or cancellation stops the loop; an empty channel returns a
                    // successful result and reading goes on with the next channel.
                    if (res.IsError)
                        return res;
                }
                return new Result<IImportData, DALError>(
                        new ImportData(
                            null,
                            datas,
                            datasConf));
            }
            catch (Exception e)
            {
                return new Result<IImportData, DALError>(DALError.BinaryCsvReadError, e.Message);
            }
        }

        /// <summary>
        /// Appends one channel's records to the shared lists; the returned ImportData wraps those
        /// same lists, so the caller only looks at IsError.
        /// </summary>
        private Result<IImportData, DALError> ReadChannel(
            IDataImporterProgressor progress,
            int i,
            BinaryReader binaryReader,
            List<IChannelData> data,
            List<IChannelDataConfData> dataConf,
            CancellationToken token)
        {
            if (token.IsCancellationRequested)
                return new Result<IImportData, DALError>(DALError.Cancel, string.Empty);

            byte channelId = binaryReader.ReadByte();
            ushort logSize_i = binaryReader.ReadUInt16();

            // An empty channel still reports a few bytes, 3 for the first channel and 2 for later
            // ones, so progress moves even when no records follow.
            if (logSize_i == 0)
            {
                progress?.Report(i == 0 ? 3 : 2);
                return new Result<IImportData, DALError>(
                        new ImportData(
                            null,
                            data,
                            dataConf));
            }

            // The warning levels are never read in this layout and stay 0, so every configuration
            // entry it produces has zero warning levels; the alarm levels are overwritten by each
            // record.
            double minAlarmError = 0;
            double maxAlarmError = 0;
            double minWarningError = 0;
            double maxWarningError = 0;
            // Last configuration entry stored for this channel; being local to ReadChannel, it
            // makes each channel's first record add an entry.
            IChannelDataConfData cachedDataConf = null;

            for (int j = 0; j < logSize_i; j++)
            {
                if (token.IsCancellationRequested)
                    return new Result<IImportData, DALError>(DALError.Cancel, string.Empty);

                int enableWarningAlarm = 0;
                // Bytes to report for this record, seeded with 4 header bytes for the first record
                // of the first channel and 3 for the first of a later channel; with all three
                // doubles present that first record reports 4 + 10 + 3 + 24 = 41.
                int progressState = (j == 0 && i == 0) ? 4 : (j == 0 ? 3 : 0);

                ChannelData cd = new ChannelData()
                {
                    ChannelId = channelId,
                    DateTime = binaryReader.ReadInt64(),
                    ErrorCode = binaryReader.ReadInt16()
                };

                progressState += 10;

                byte length = binaryReader.ReadByte();
                progressState++;

                // A length byte of 8 means a double follows; any other value is treated as absent
                // and nothing more is read for that field, so Value is left unset.
                if (length == 8)
                {
                    cd.Value = binaryReader.ReadDouble();
                    progressState += length;
                }
                length = binaryReader.ReadByte();
                progressState++;

                // The flag records which alarm bounds were present, 2 for the minimum and 1 for
                // the maximum, so both give 3.
                if (length == 8)
                {
                    minAlarmError = binaryReader.ReadDouble();
                    progressState += length;
                    enableWarningAlarm = 2;
                }
                else
                    minAlarmError = 0;

                length = binaryReader.ReadByte();
                progressState++;

                if (length == 8)
                {
                    maxAlarmError = binaryReader.ReadDouble();
                    progressState += length;
                    enableWarningAlarm |= 1;
                }
                else
                    maxAlarmError = 0;

                data.Add(cd);

                // Levels are compared through IsEqual. Three records all carrying min 10 and max
                // 20 give one entry dated at the first, and a fourth with no maximum adds a second
                // entry with max 0 and flag 2.
                if (cachedDataConf == null ||
                        cachedDataConf.AlarmMinLevel.IsEqual(minAlarmError) == false ||
                        cachedDataConf.AlarmMaxLevel.IsEqual(maxAlarmError) == false ||
                        cachedDataConf.WarningMinLevel.IsEqual(minWarningError) == false ||
                        cachedDataConf.WarningMaxLevel.IsEqual(maxWarningError) == false ||
                        cachedDataConf.EnableAlarmWarning != enableWarningAlarm)
                {
                    cachedDataConf = new ChannelDataConfData()
                    {
                        ChannelId = cd.ChannelId,
                        DateTime = cd.DateTime,
                        AlarmMinLevel = minAlarmError,
                        AlarmMaxLevel = maxAlarmError,
                        WarningMinLevel = minWarningError,
                        WarningMaxLevel = maxWarningError,
                        EnableAlarmWarning = (byte)enableWarningAlarm
                    };
                    dataConf.Add(cachedDataConf);
                }

                progress?.Report(progressState);
            }
            return new Result<IImportData, DALError>(
                    new ImportData(
                        null,
                        data,
                        dataConf));
        }
    }
}
