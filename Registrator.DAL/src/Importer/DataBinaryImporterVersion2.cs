/*
 * Decodes the second binary layout, which matches the first except that each record carries two
 * more optional doubles, the minimum and maximum warning levels. Read walks the channel count and
 * channels, and ReadChannel turns each channel's records into ChannelData entries. It adds a
 * ChannelDataConfData entry whenever the four levels or the enable flags change. ReadChannel is
 * protected and Read virtual, so the third layout can reuse the record decoding behind a different
 * prefix.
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
    internal class DataBinaryImporterVersion2 :
        IDataBinaryVersionImporter
    {
        /// <summary>
        /// A channel count of 0 returns an empty result after reporting one byte; otherwise
        /// channels are read in order into shared lists, stopping at the first error or
        /// cancellation.
        /// </summary>
        public virtual Result<IImportData, DALError> Read(
            IDataImporterProgressor progress,
            BinaryReader binaryReader,
            CancellationToken token)
        {
            try
            {
                List<IChannelData> datas = new List<IChannelData>();
                List<IChannelDataConfData> datasConf = new List<IChannelDataConfData>();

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
        /// The channel block starts with an id byte and a two-byte record count. A count of 0
        /// returns at once after a small progress report, and since the result is not an error the
        /// caller carries on with the next channel.
        /// </summary>
        protected Result<IImportData, DALError> ReadChannel(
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

            if (logSize_i == 0)
            {
                progress?.Report(i == 0 ? 3 : 2);
                return new Result<IImportData, DALError>(
                        new ImportData(
                            null,
                            data,
                            dataConf));
            }

            double minAlarmError = 0;
            double maxAlarmError = 0;
            double minWarningError = 0;
            double maxWarningError = 0;
            // Cache of the last configuration entry for this channel; it is local, so the first
            // record of every channel adds an entry.
            IChannelDataConfData cachedDataConf = null;

            for (int j = 0; j < logSize_i; j++)
            {
                if (token.IsCancellationRequested)
                    return new Result<IImportData, DALError>(DALError.Cancel, string.Empty);

                // Flag bits set below are 2 for minimum alarm, 1 for maximum alarm, 8 for minimum
                // warning and 4 for maximum warning, so a record with all four levels gives 15 and
                // one with only the alarms gives 3.
                int enableWarningAlarm = 0;
                // Bytes to report for this record, seeded with 4 header bytes for the first record
                // of the first channel and 3 for the first of a later channel; with all five
                // doubles present the first record reports 4 + 10 + 5 + 40 = 59, a later one 55.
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

                // Each field is a length byte followed by a double only when that byte is 8; any
                // other length leaves the field absent and nothing more is consumed.
                if (length == 8)
                {
                    cd.Value = binaryReader.ReadDouble();
                    progressState += length;
                }
                length = binaryReader.ReadByte();
                progressState++;

                // An absent bound is set back to 0 rather than kept from the previous record, so
                // the comparison below sees this record's levels.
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

                length = binaryReader.ReadByte();
                progressState++;

                if (length == 8)
                {
                    minWarningError = binaryReader.ReadDouble();
                    progressState += length;
                    enableWarningAlarm |= 8;
                }
                else
                    minWarningError = 0;

                length = binaryReader.ReadByte();
                progressState++;

                if (length == 8)
                {
                    maxWarningError = binaryReader.ReadDouble();
                    progressState += length;
                    enableWarningAlarm |= 4;
                }
                else
                    maxWarningError = 0;

                data.Add(cd);
                // A new configuration entry, dated at this record, is added only when any of the
                // four levels, compared through IsEqual, or the flag differs from the cached one;
                // a run of records with identical thresholds therefore produces a single entry.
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

                // Reported only after the record is fully read, so a cancellation caught at the
                // next loop start leaves progress at the last complete record.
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
