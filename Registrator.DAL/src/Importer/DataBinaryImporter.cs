/*
 * Reads a binary log of per-channel readings and alarm thresholds into an IImportData result, with
 * progress reporting and cancellation. A path is buffered into a MemoryStream and wrapped in a
 * BinaryReader. The private overload then resets the progress counters, takes the format version
 * from a two-byte header unless the version field is 1, and hands off to a version-specific
 * reader. That reader calls back into Report on this instance, so the byte counters are shared by
 * both objects during one read. Failures are returned as error results.
 */
using Newtonsoft.Json;
using Jalmenex.Base;
using Jalmenex.Base.Extensions;
using Registrator.DAL.Db.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Registrator.DAL.Importer
{
    public sealed class DataBinaryImporter :
        IDataBinaryImporter,
        IImporter<IImportData>,
        IBaseImporter,
        IDataImporterProgressor
    {
        /// <summary>
        /// Any value above 1 means the ushort version is read from the stream. A value of 1 reads
        /// with no version header.
        /// </summary>
        private int version = 3 /*для удобства тестирования*/;

        /// <summary>
        /// Without a token argument the token field stays default(CancellationToken), which is
        /// never cancelled; without a progress argument, Report still computes percentages but
        /// sends them nowhere.
        /// </summary>
        public DataBinaryImporter()
        {
        }

        public DataBinaryImporter(
            CancellationToken token)
        {
            this.token = token;
        }

        public DataBinaryImporter(
            IProgress<int> progress)
        {
            SetProgress(progress);
        }

        public DataBinaryImporter(int version)
        {
            this.version = version;
        }

        public DataBinaryImporter(
            IProgress<int> progress,
            CancellationToken token)
        {
            SetProgress(progress);
            this.token = token;
        }

        public DataBinaryImporter(
            IProgress<int> progress,
            int version)
        {
            SetProgress(progress);
            this.version = version;
        }

        public DataBinaryImporter(
            IProgress<int> progress,
            CancellationToken token,
            int version)
        {
            SetProgress(progress);
            this.token = token;
            this.version = version;
        }

        /// <summary>
        /// Runs the typed Read and copies its error flag, code, message and data into a result
        /// typed on IBaseImportData, so callers going through IBaseImporter see the same outcome;
        /// the stream overload below does the same.
        /// </summary>
        Result<IBaseImportData, DALError> IBaseImporter.Read(string path)
        {
            var res = Read(path);
            return new Result<IBaseImportData, DALError>(
                res.IsError,
                res.ErrorCode,
                res.Message,
                res.Data);
        }

        Result<IBaseImportData, DALError> IBaseImporter.Read(Stream stream)
        {
            var res = Read(stream);
            return new Result<IBaseImportData, DALError>(
                res.IsError,
                res.ErrorCode,
                res.Message,
                res.Data);
        }

        public Result<IImportData, DALError> Read(string path)
        {
            try
            {
                // A path without an extension gets ".bin" appended, so "log" opens "log.bin" while
                // "log.dat" is opened as given. The whole file is buffered so the parser works on
                // a MemoryStream, whose Length and Position the progress total relies on.
                using (FileStream fs = File.OpenRead(Path.HasExtension(path) ? path : $"{path}.{"bin"}"))
                {
                    var bytes = fs.ReadBytes();
                    return Read(
                        new MemoryStream(bytes));
                }
            }
            catch (Exception e)
            {
                // A missing or unreadable file ends here as BinaryCsvReadError carrying the
                // exception message.
                return new Result<IImportData, DALError>(DALError.BinaryCsvReadError, e.Message);
            }
        }

        public Result<IImportData, DALError> Read(Stream stream)
        {
            try
            {
                // Disposing the BinaryReader also closes the stream it wraps, so a caller's stream
                // is closed once this returns.
                using (BinaryReader binaryReader = new BinaryReader(stream))
                {
                    return Read(binaryReader);
                }
            }
            catch (Exception e)
            {
                return new Result<IImportData, DALError>(DALError.BinaryCsvReadError, e.Message);
            }
        }

        private Result<IImportData, DALError> Read(BinaryReader binaryReader)
        {
            try
            {
                if (token.IsCancellationRequested)
                    return new Result<IImportData, DALError>(DALError.Cancel, string.Empty);

                // Progress is measured against the bytes left from the current position, and the
                // counters are reset so a reused instance starts each read at zero. A stream that
                // cannot report its Length throws here and comes back as BinaryCsvReadError.
                totalBytes = binaryReader.BaseStream.Length - binaryReader.BaseStream.Position;
                readBytes = 0;
                progressIndex = 0;

                List<IChannelData> datas = new List<IChannelData>();
                List<IChannelDataConfData> datasConf = new List<IChannelDataConfData>();

                // The version read from the stream is kept for this read only, so a reused
                // instance reads the next file's header as well.
                var fileVersion = version;
                // BinaryReader reads this header little-endian, and these two bytes are never
                // passed to Report.
                if (version > 1)
                    fileVersion = binaryReader.ReadUInt16();

                switch (fileVersion)
                {
                    // Each version reader gets this instance as its progressor, so its byte counts
                    // feed Report below.
                    case 1:
                        return (new DataBinaryImporterVersion1()).Read(
                            this,
                            binaryReader,
                            token);

                    case 2:
                        return (new DataBinaryImporterVersion2()).Read(
                             this,
                            binaryReader,
                            token);

                    case 3:
                        return (new DataBinaryImporterVersion3()).Read(
                             this,
                            binaryReader,
                            token);

                    // A header value outside 1 to 3 returns InternalError with an empty message
                    // and reads nothing further.
                    default:
                        return new Result<IImportData, DALError>(DALError.InternalError, string.Empty);
                }
            }
            catch (Exception e)
            {
                return new Result<IImportData, DALError>(DALError.BinaryCsvReadError, e.Message);
            }
        }

        #region BinaryDataReaderProgressFunc
        private IProgress<int> progress;
        public void SetProgress(IProgress<int> progress)
        {
            this.progress = progress;
        }

        private CancellationToken token;

        private long totalBytes = 0;
        private long readBytes = 0;
        private int progressIndex = 0;

        /// <summary>
        /// Accumulates consumed bytes and turns them into a whole percentage of totalBytes,
        /// multiplying before dividing so integer division does not truncate small fractions to 0:
        /// with totalBytes 200, a report of 41 bytes gives 100 * 41 / 200 = 20.
        /// </summary>
        public void Report(long bytes)
        {
            readBytes += bytes;

            int pIndex = (int)((100 * readBytes) / totalBytes);

            // Because the test is >=, an unchanged percentage is forwarded again on every call,
            // and progressIndex only moves upward within one read.
            if (pIndex >= progressIndex)
            {
                progress?.Report(pIndex);
                progressIndex = pIndex;
            }
        }
        #endregion
    }
}
