/*
 * Serializes export data into a versioned binary layout, either to a file it creates or to a
 * stream the caller supplies. Open creates the file and keeps a BinaryWriter in a field; that
 * field being null is what marks the exporter as closed. Export writes through the field's writer,
 * while the path overloads of Write run Open, the export and Close in one call. The stream
 * overloads use a local writer and never touch the field. Every route ends in InnerExport, which
 * writes a header and passes each channel to FillData, where thresholds are chosen per point from
 * a time-ordered configuration sequence.
 */
using Jalmenex.Base.Extensions;

namespace Registrator.DAL.Exporter
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Jalmenex.Base;
    using Registrator.DAL.Db.Models;

    /// <summary>
    /// Формат бинарных файлов данных
    /// </summary>
    public sealed class DataBinaryExporter : IDataBinaryExporter
    {
        private const string FileExt = "bin";

        /// <summary>
        /// Set by Open and cleared by Close; Export refuses to write while it is null.
        /// </summary>
        private BinaryWriter binaryWriter;
        private readonly int version;

        public DataBinaryExporter()
        {
            // Version 3 makes InnerExport write both the version word and the extra header byte,
            // and makes FillData add the warning slots.
            this.version = 3;
        }

        public DataBinaryExporter(int version)
        {
            this.version = version;
        }

        public string FileName { get; set; }

        public string Type => FileExt;

        /// <summary>
        /// A non-empty path replaces FileName and gets the .bin suffix only if it has no extension
        /// ("out" becomes "out.bin", "out.dat" stays). A null or empty path reuses the FileName
        /// already set. File errors are not caught here.
        /// </summary>
        public Result<bool, DALError> Open(string path = null)
        {
            if (!string.IsNullOrEmpty(path))
            {
                this.FileName = Path.HasExtension(path) ? path : $"{path}.{this.Type}";
            }

            this.binaryWriter = new BinaryWriter(File.Create(this.FileName));

            return new Result<bool, DALError>(true);
        }

        /// <summary>
        /// A second call does nothing because the field is already null. An exception while closing
        /// is returned as BinaryCsvWriteError rather than thrown.
        /// </summary>
        public Result<bool, DALError> Close()
        {
            try
            {
                if (this.binaryWriter != null)
                {
                    this.binaryWriter.Close();
                    this.binaryWriter = null;
                }

                return new Result<bool, DALError>(true);
            }
            catch (System.Exception ex)
            {
                return new Result<bool, DALError>(DALError.BinaryCsvWriteError, ex.Message);
            }
        }

        public bool IsClosed()
        {
            return this.binaryWriter == null;
        }

        /// <summary>
        /// Needs a prior Open. Data is validated before the open-state check, so invalid data
        /// reports the data error even when the exporter is closed.
        /// </summary>
        public DALResult Export(IExportData data, IExportConf conf = null)
        {
            try
            {
                if (data == null || !data.IsValid)
                {
                    return new DALResult(DALError.BinaryCsvWriteIncorrectDataError, "Данные на запись в файл не корректны");
                }
                if (this.IsClosed())
                {
                    return new DALResult(DALError.BinCsvIsClosed, "Файл не открыт");
                }
                return this.InnerExport(this.binaryWriter, data);
            }
            catch (System.Exception ex)
            {
                return new DALResult(DALError.BinaryCsvWriteError, ex.Message);
            }
        }

        /// <summary>
        /// The finally block closes the file on every exit, including validation failures and
        /// exceptions. Close's own result is discarded.
        /// </summary>
        public DALResult Write(string path, IExportData data, IExportConf conf = null)
        {
            try
            {
                if (data == null || !data.IsValid)
                {
                    return new DALResult(DALError.BinaryCsvWriteIncorrectDataError, "Данные на запись в файл не корректны");
                }
                var open = this.Open(path);
                if (open.IsError)
                {
                    return new DALResult(open.Error.Code, open.Error.Message);
                }

                var result = this.Export(data, conf);

                return result;
            }
            catch (System.Exception ex)
            {
                return new DALResult(DALError.BinaryCsvWriteError, ex.Message);
            }
            finally
            {
                this.Close();
            }
        }

        /// <summary>
        /// Writes through a local writer, so the exporter's open/closed state is unchanged. This
        /// method does not close the stream.
        /// </summary>
        public DALResult Write(Stream stream, IExportData data, IExportConf conf = null)
        {
            try
            {
                if (data == null || !data.IsValid)
                {
                    return new DALResult(
                        DALError.BinaryCsvWriteIncorrectDataError,
                        "Данные на запись в файл не корректны");
                }
                var writer = new BinaryWriter(stream);
                var result = this.InnerExport(writer, data);

                return result;
            }
            catch (System.Exception ex)
            {
                return new DALResult(DALError.BinaryCsvWriteError, ex.Message);
            }
        }

        /// <summary>
        /// Same open, export and close sequence as the other path overload, but it writes the
        /// single-channel layout.
        /// </summary>
        public DALResult Write(string path, ISheetChannel data, IExportConf conf = null)
        {
            try
            {
                if (data == null || !data.IsValid())
                {
                    return new DALResult(DALError.BinaryCsvWriteIncorrectDataError, "Данные на запись в файл не корректны");
                }

                var open = this.Open(path);
                if (open.IsError)
                {
                    return new DALResult(open.Error.Code, open.Error.Message);
                }

                var result = InnerExport(this.binaryWriter, data);

                return result;
            }
            catch (System.Exception ex)
            {
                return new DALResult(DALError.BinaryCsvWriteError, ex.Message);
            }
            finally
            {
                this.Close();
            }
        }

        public DALResult Write(Stream stream, ISheetChannel data, IExportConf conf = null)
        {
            try
            {
                if (data == null || !data.IsValid())
                {
                    return new DALResult(DALError.BinaryCsvWriteIncorrectDataError, "Данные на запись в файл не корректны");
                }
                var writer = new BinaryWriter(stream);
                var result = this.InnerExport(writer, data);
                return result;
            }
            catch (System.Exception ex)
            {
                return new DALResult(DALError.BinaryCsvWriteError, ex.Message);
            }
        }

        /// <summary>
        /// Channels are written in list order and writing stops at the first error. On success the
        /// result is the stream position, which is the total byte count when writing started at
        /// position 0.
        /// </summary>
        private DALResult FillData(BinaryWriter binaryWriter, IList<ISheetChannel> sheetData)
        {
            foreach (var item in sheetData)
            {
                var result = this.FillData(binaryWriter, item);
                if (result.IsError)
                {
                    return result;
                }
            }

            return new DALResult((int)binaryWriter.BaseStream.Position);
        }

        /// <summary>
        /// Each channel record is its Number as a byte, then its point count as a ushort, then one
        /// entry per point. The casts narrow silently: a Number of 300 is stored as 44, and a count
        /// above 65535 wraps although every point is still written.
        /// </summary>
        private DALResult FillData(BinaryWriter binaryWriter, ISheetChannel data)
        {
            binaryWriter.Write((byte)data.ChannelConf.Number);
            var dataCount = (ushort)data.ChannelData.Count();
            binaryWriter.Write(dataCount);

            IChannelDataConfData firstData = null, secondData = null;

            // MoveNext both detects an absent or empty configuration and positions on its first
            // element, which Current reads below. Without configuration, every threshold slot is a
            // lone zero byte, so each entry still has as many slots as in the configured branch.
            if (data.DataConf == null || !data.DataConf.MoveNext())
            {
                foreach (var item in data.ChannelData)
                {
                    binaryWriter.Write(item.DateTime);
                    binaryWriter.Write(item.ErrorCode);
                    // A positive ErrorCode writes marker 0 with no value; otherwise marker 8 is
                    // followed by the value.
                    if (item.ErrorCode > 0)
                    {
                        binaryWriter.Write((byte)0);
                    }
                    else
                    {
                        binaryWriter.Write((byte)8);
                        binaryWriter.Write(item.Value);
                    }
                    binaryWriter.Write((byte)0);
                    binaryWriter.Write((byte)0);
                    if (this.version > 1)
                    {
                        binaryWriter.Write((byte)0);
                        binaryWriter.Write((byte)0);
                    }
                }

                return new DALResult((int)binaryWriter.BaseStream.Position);
            }

            firstData = data.DataConf.Current;
            // secondData's DateTime marks where firstData stops applying; null means firstData
            // covers all remaining points.
            secondData = data.DataConf.MoveNext() ? data.DataConf.Current : null;
            foreach (var item in data.ChannelData)
            {
                if (secondData != null)
                {
                    // Keeps firstData as the last configuration not later than the point, which
                    // relies on both sequences ascending in time because the enumerator never
                    // moves back. With configurations at 10 and 20 and points at 5, 15 and 25,
                    // points 5 and 15 use the one at 10, while point 25 moves to 20 and leaves
                    // secondData null.
                    while (item.DateTime >= secondData.DateTime)
                    {
                        firstData = secondData;
                        secondData = data.DataConf.MoveNext() ? data.DataConf.Current : null;
                        if (secondData == null)
                        {
                            // Without this exit, the loop condition would read DateTime from a
                            // null secondData.
                            break;
                        }
                    }
                }

                binaryWriter.Write(item.DateTime);
                binaryWriter.Write(item.ErrorCode);
                if (item.ErrorCode > 0)
                {
                    binaryWriter.Write((byte)0);
                }
                else
                {
                    binaryWriter.Write((byte)8);
                    binaryWriter.Write(item.Value);
                }

                // A set bit writes marker 8 and the level, while a cleared bit writes a lone 0.
                // Bit 1 selects AlarmMinLevel and bit 0 AlarmMaxLevel; above version 1, bit 3
                // selects WarningMinLevel and bit 2 WarningMaxLevel.
                var enableAlarmWarning = firstData.EnableAlarmWarning;
                if (enableAlarmWarning.GetBit(1))
                {
                    binaryWriter.Write((byte)8);
                    binaryWriter.Write(firstData.AlarmMinLevel);
                }
                else
                {
                    binaryWriter.Write((byte)0);
                }

                if (enableAlarmWarning.GetBit(0))
                {
                    binaryWriter.Write((byte)8);
                    binaryWriter.Write(firstData.AlarmMaxLevel);
                }
                else
                {
                    binaryWriter.Write((byte)0);
                }

                // версия выше 1
                if (this.version > 1)
                {
                    if (enableAlarmWarning.GetBit(3))
                    {
                        binaryWriter.Write((byte)8);
                        binaryWriter.Write(firstData.WarningMinLevel);
                    }
                    else
                    {
                        binaryWriter.Write((byte)0);
                    }

                    if (enableAlarmWarning.GetBit(2))
                    {
                        binaryWriter.Write((byte)8);
                        binaryWriter.Write(firstData.WarningMaxLevel);
                    }
                    else
                    {
                        binaryWriter.Write((byte)0);
                    }
                }
            }

            return new DALResult((int)binaryWriter.BaseStream.Position);
        }

        /// <summary>
        /// Above version 1 the output starts with the version as a ushort, and above version 2 a
        /// byte 1 follows. Version 1 has no header. Next comes the channel count as a single byte,
        /// so more than 255 channels wraps it.
        /// </summary>
        public DALResult InnerExport(
            BinaryWriter binaryWriter,
            IExportData data)
        {
            var sheetData = SheetChannel.Prepare(data);
            if (this.version > 1)
            {
                binaryWriter.Write((ushort)this.version);
                if (this.version > 2)
                {
                    binaryWriter.Write((byte)1);
                }
            }

            // Empty input still produces the header and a zero count, and the result is 0 rather
            // than the stream position.
            if (!sheetData.Any())
            {
                binaryWriter.Write((byte)0);
                binaryWriter.Flush();

                return new DALResult(0);
            }

            var sheetDataCount = (byte)sheetData.Count();
            binaryWriter.Write(sheetDataCount);

            var dataResult = this.FillData(binaryWriter, sheetData);
            if (dataResult.IsError)
            {
                return dataResult;
            }
            // Reached only when every channel succeeded; the error return above skips the flush.
            binaryWriter.Flush();

            return dataResult;
        }

        /// <summary>
        /// The version word is written for every version, including 1, followed by a byte 0 and one
        /// channel record. No channel count is written.
        /// </summary>
        public DALResult InnerExport(
            BinaryWriter binaryWriter,
            ISheetChannel data)
        {
            var sheetData = data;

            binaryWriter.Write((ushort)this.version);

            binaryWriter.Write((byte)0);

            var dataResult = this.FillData(binaryWriter, sheetData);
            if (dataResult.IsError)
            {
                return dataResult;
            }
            binaryWriter.Flush();

            return dataResult;
        }
    }
}
