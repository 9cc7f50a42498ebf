/*
 * Reads ZIP archives of registrator data, with an optional password, and turns them into
 * structured import results, raw bytes or per-entry text. Each path overload checks the path, adds
 * ".zip" when the path has no extension, opens the file and passes the stream to the matching
 * stream overload. The stream overload checks for null and calls a private worker, and every
 * exception comes back as a ZipReadError result instead of escaping. The structured workers first
 * read the info.txt entry for the registrator description, date and format number, then rewind the
 * stream and give it to a ZipImporterVersion1, 2 or 3 reader chosen by that number. The base-class
 * date, the format version and the progress high-water mark are instance fields, so two imports
 * running at once on one instance would overwrite each other's values.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Jalmenex.Base;
using Jalmenex.Base.Extensions;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Extensions;
using Registrator.DAL.Models;

#endregion

namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Every public Read overload returns a Result in place of throwing. Null arguments and empty
    /// paths give ZipError, and failures during reading give ZipReadError.
    /// </summary>
    public sealed class ZipImporter : BaseImporter, IZipImporter, IZipDataImporterProgressor
    {
        #region  Fields & Property

        /// <summary>
        /// Sink for percentage progress. Every call site uses ?., so a null sink just means nothing
        /// is reported.
        /// </summary>
        private IProgress<int> progress;
        /// <summary>
        /// Passed unchanged to the versioned readers. Parse&lt;TData&gt;, GetData and GetFileData
        /// do not use it.
        /// </summary>
        private readonly bool isBinImportData;
        /// <summary>
        /// Holds 3 or the constructor's value until a structured Parse runs. Prepare then
        /// overwrites it through its out parameter with the archive's own format number, so the
        /// constructor value does not pick the reader on those paths.
        /// </summary>
        private int version = 3;

        /// <summary>
        /// Constructors without a token leave this as the default CancellationToken, which can
        /// never be cancelled. Only the versioned readers receive it.
        /// </summary>
        private System.Threading.CancellationToken token;

        /// <summary>
        /// Only ZipImporterVersion3 receives this count; the older readers are built without it.
        /// </summary>
        private readonly int channelCount;

        /// <summary>
        /// Highest percentage already forwarded by Report. Each structured Parse resets it to 0 so
        /// the progress of a new import is not hidden behind the previous import's maximum.
        /// </summary>
        private int progressIndex;
        #endregion Fields & Property


        #region Ctor

        /// <summary>
        /// Constructors without a date argument use the base class's parameterless constructor. The
        /// defaults are binary import data on and 32 channels.
        /// </summary>
        public ZipImporter(bool isBinImportData = true, int channelCount = 32)
        {
            this.isBinImportData = isBinImportData;
            this.channelCount = channelCount;
        }

        /// <summary>
        /// The date given here is only a starting value, because DefineDate, Prepare and info.txt
        /// parsing all reassign the base date field while reading.
        /// </summary>
        public ZipImporter(DateTime date, bool isBinImportData = true, int channelCount = 32) : base(date)
        {
            this.isBinImportData = isBinImportData;
            this.channelCount = channelCount;
        }

        public ZipImporter(DateTime date, System.Threading.CancellationToken token, bool isBinImportData = true, int channelCount = 32) : base(date)
        {
            this.token = token;
            this.isBinImportData = isBinImportData;
            this.channelCount = channelCount;
        }

        public ZipImporter(IProgress<int> progress, bool isBinImportData = true, int channelCount = 32)
        {
            SetProgress(progress);
            this.isBinImportData = isBinImportData;
            this.channelCount = channelCount;
        }

        public ZipImporter(IProgress<int> progress, System.Threading.CancellationToken token, bool isBinImportData = true, int channelCount = 32)
        {
            SetProgress(progress);
            this.isBinImportData = isBinImportData;
            this.token = token;
            this.channelCount = channelCount;
        }

        public ZipImporter(IProgress<int> progress, DateTime date, bool isBinImportData = true, int channelCount = 32) : base(date)
        {
            SetProgress(progress);
            this.isBinImportData = isBinImportData;
            this.channelCount = channelCount;
        }

        public ZipImporter(IProgress<int> progress, DateTime date, System.Threading.CancellationToken token, bool isBinImportData = true, int channelCount = 32) : base(date)
        {
            SetProgress(progress);
            this.isBinImportData = isBinImportData;
            this.token = token;
            this.channelCount = channelCount;
        }

        /// <summary>
        /// On the structured Read paths the version passed here is replaced by the number read from
        /// info.txt before any reader is chosen.
        /// </summary>
        public ZipImporter(int version, IProgress<int> progress, bool isBinImportData = true, int channelCount = 32)
        {
            this.version = version;
            SetProgress(progress);
            this.isBinImportData = isBinImportData;
            this.channelCount = channelCount;
        }

        public ZipImporter(int version, IProgress<int> progress, DateTime date, bool isBinImportData = true, int channelCount = 32) : base(date)
        {
            this.version = version;
            SetProgress(progress);
            this.isBinImportData = isBinImportData;
            this.channelCount = channelCount;
        }

        public ZipImporter(int version, IProgress<int> progress, DateTime date, System.Threading.CancellationToken token, bool isBinImportData = true, int channelCount = 32)
            : base(date)
        {
            this.version = version;
            SetProgress(progress);
            this.token = token;
            this.isBinImportData = isBinImportData;
            this.channelCount = channelCount;
        }
        #endregion Ctor

        /// <summary>
        /// DefineDate runs with the full path before the file is opened, and its bool result is
        /// ignored here. Parse&lt;TData&gt;, by contrast, aborts when DefineDate fails for an entry
        /// name.
        /// </summary>
        public Result<TData, DALError> Read<TData>(ITextImporter<TData> importer, string path, string password) where TData : IBaseRegistratorImportData
        {
            if (importer == null)
            {
                return new Result<TData, DALError>(DALError.ZipError, "Importer is undefined");
            }

            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return new Result<TData, DALError>(DALError.ZipError, "Не корректный путь");
                }

                DefineDate(path);

                // The extension test only checks for a dot suffix, so "rec" opens "rec.zip" but
                // "rec.bin" is opened as is. A missing file makes File.Open throw, and the catch
                // turns that into ZipReadError.
                using (var fs = File.Open(
                    Path.HasExtension(path) ? path : $"{path}.zip", FileMode.Open))
                {
                    return Read(importer, fs, password);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is returned, not its stack trace.
                return new Result<TData, DALError>(DALError.ZipReadError, ex.Message);
            }
        }

        public Result<TData, DALError> Read<TData>(ITextImporter<TData> importer, Stream stream, string password) where TData : IBaseRegistratorImportData
        {
            if (importer == null)
            {
                return new Result<TData, DALError>(DALError.ZipError, "Importer is undefined");
            }

            if (stream == null)
            {
                return new Result<TData, DALError>(DALError.ZipError, "Stream is undefined");
            }

            try
            {
                return Parse(importer, stream, password);
            }
            catch (Exception ex)
            {
                return new Result<TData, DALError>(DALError.ZipReadError, ex.Message);
            }
        }

        /// <summary>
        /// Unlike most overloads, this one returns ex.ToString(), so the error text carries the
        /// exception type and stack trace as well as the message.
        /// </summary>
        public Result<IImportDataEx, DALError> Read(string path, string password)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return new Result<IImportDataEx, DALError>(DALError.ZipError, "Не корректный путь");
                }

                DefineDate(path);

                using (var fs = File.Open(
                    Path.HasExtension(path) ? path : $"{path}.zip", FileMode.Open))
                {
                    return Read(fs, password);
                }
            }
            catch (Exception ex)
            {
                return new Result<IImportDataEx, DALError>(DALError.ZipReadError, ex.ToString());
            }
        }

        public Result<IImportDataEx, DALError> Read(Stream stream, string password)
        {
            if (stream == null)
            {
                return new Result<IImportDataEx, DALError>(DALError.ZipError, "Stream is undefined");
            }

            try
            {
                return Parse(stream, password);
            }
            catch (Exception ex)
            {
                return new Result<IImportDataEx, DALError>(DALError.ZipReadError, ex.ToString());
            }
        }

        /// <summary>
        /// importType is handed through Parse to the versioned reader to limit what it imports; the
        /// two-argument overloads pass ImportType.all.
        /// </summary>
        public Result<IImportDataEx, DALError> Read(string path, string password, ImportType importType)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return new Result<IImportDataEx, DALError>(DALError.ZipError, "Не корректный путь");
                }

                DefineDate(path);

                using (var fs = File.Open(
                    Path.HasExtension(path) ? path : $"{path}.zip", FileMode.Open))
                {
                    return Read(fs, password, importType);
                }
            }
            catch (Exception ex)
            {
                return new Result<IImportDataEx, DALError>(DALError.ZipReadError, ex.Message);
            }
        }

        public Result<IImportDataEx, DALError> Read(Stream stream, string password, ImportType importType)
        {
            if (stream == null)
            {
                return new Result<IImportDataEx, DALError>(DALError.ZipError, "Stream is undefined");
            }

            try
            {
                return Parse(stream, password, importType);
            }
            catch (Exception ex)
            {
                return new Result<IImportDataEx, DALError>(DALError.ZipReadError, ex.Message);
            }
        }

        /// <summary>
        /// The channel filter only takes effect for archives whose info.txt declares format 3 or
        /// higher; older formats are imported whole.
        /// </summary>
        public Result<IImportDataEx, DALError> Read(string path, string password, int channelNumber)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return new Result<IImportDataEx, DALError>(DALError.ZipError, "Не корректный путь");
                }

                DefineDate(path);

                using (var fs = File.Open(
                    Path.HasExtension(path) ? path : $"{path}.zip", FileMode.Open))
                {
                    return Read(fs, password, channelNumber);
                }
            }
            catch (Exception ex)
            {
                return new Result<IImportDataEx, DALError>(DALError.ZipReadError, ex.Message);
            }
        }

        public Result<IImportDataEx, DALError> Read(Stream stream, string password, int channelNumber)
        {
            if (stream == null)
            {
                return new Result<IImportDataEx, DALError>(DALError.ZipError, "Stream is undefined");
            }

            try
            {
                return Parse(stream, password, channelNumber);
            }
            catch (Exception ex)
            {
                return new Result<IImportDataEx, DALError>(DALError.ZipReadError, ex.Message);
            }
        }

        public Result<IImportDataEx, DALError> Read(string path, string password, int[] channelNumbers)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return new Result<IImportDataEx, DALError>(DALError.ZipError, "Не корректный путь");
                }

                DefineDate(path);

                using (var fs = File.Open(
                    Path.HasExtension(path) ? path : $"{path}.zip", FileMode.Open))
                {
                    return Read(fs, password, channelNumbers);
                }
            }
            catch (Exception ex)
            {
                return new Result<IImportDataEx, DALError>(DALError.ZipReadError, ex.Message);
            }
        }

        public Result<IImportDataEx, DALError> Read(Stream stream, string password, int[] channelNumbers)
        {
            if (stream == null)
            {
                return new Result<IImportDataEx, DALError>(DALError.ZipError, "Stream is undefined");
            }

            try
            {
                return Parse(stream, password, channelNumbers);
            }
            catch (Exception ex)
            {
                return new Result<IImportDataEx, DALError>(DALError.ZipReadError, ex.Message);
            }
        }

        /// <summary>
        /// Unlike the structured Read overloads, this path does not call DefineDate, so the base
        /// date field is left unchanged.
        /// </summary>
        public Result<byte[], DALError> ReadBytes(string path, string password)
        {
            if (string.IsNullOrEmpty(path))
            {
                return new Result<byte[], DALError>(DALError.ZipError, "Не корректный путь");
            }

            try
            {
                using (var fs = File.Open(
                    Path.HasExtension(path) ? path : $"{path}.zip", FileMode.Open))
                {
                    return ReadBytes(fs, password);
                }
            }
            catch (Exception ex)
            {
                return new Result<byte[], DALError>(DALError.ZipReadError, ex.Message);
            }
        }

        public Result<byte[], DALError> ReadBytes(Stream stream, string password)
        {
            if (stream == null)
            {
                return new Result<byte[], DALError>(DALError.ZipError, "Stream is undefined");
            }

            try
            {
                return GetData(stream, password);
            }
            catch (Exception ex)
            {
                return new Result<byte[], DALError>(DALError.ZipReadError, ex.Message);
            }
        }

        /// <summary>
        /// Like ReadBytes, this path does not call DefineDate.
        /// </summary>
        public Result<IEnumerable<IFileData>, DALError> ReadFileData(string path, string password)
        {
            if (string.IsNullOrEmpty(path))
            {
                return new Result<IEnumerable<IFileData>, DALError>(DALError.ZipError, "Не корректный путь");
            }

            try
            {
                using (var fs = File.Open(
                    Path.HasExtension(path) ? path : $"{path}.zip", FileMode.Open))
                {
                    return ReadFileData(fs, password);
                }
            }
            catch (Exception ex)
            {
                return new Result<IEnumerable<IFileData>, DALError>(DALError.ZipReadError, ex.Message);
            }
        }

        public Result<IEnumerable<IFileData>, DALError> ReadFileData(Stream stream, string password)
        {
            if (stream == null)
            {
                return new Result<IEnumerable<IFileData>, DALError>(DALError.ZipError, "Stream is undefined");
            }

            try
            {
                return GetFileData(stream, password);
            }
            catch (Exception ex)
            {
                return new Result<IEnumerable<IFileData>, DALError>(DALError.ZipReadError, ex.Message);
            }
        }

        #region Private

        #region Common

        /// <summary>
        /// Public so the sink can be swapped after construction. It does not reset progressIndex;
        /// only the structured Parse methods do that.
        /// </summary>
        public void SetProgress(IProgress<int> progress)
        {
            this.progress = progress;
        }

        /// <summary>
        /// Converts a byte count into a whole percentage and forwards it only when it exceeds the
        /// last reported one. For example, 250 of 1000 bytes gives 25, which is sent if
        /// progressIndex is below 25 and skipped otherwise.
        /// </summary>
        public void Report(long readBytes, long totalBytes)
        {
            // 100L keeps the product in long arithmetic before the division truncates toward zero.
            // totalBytes must be non-zero, or the integer division throws.
            var value = (int)(100L * readBytes / totalBytes);
            // progressIndex advances even when progress is null, so attaching a sink later does
            // not replay earlier percentages.
            if (value > progressIndex)
            {
                progress?.Report(value);
                progressIndex = value;
            }
        }

        #endregion Common

        /// <summary>
        /// Decompresses every entry in archive order and appends their contents into one memory
        /// buffer. Entry boundaries and names are not kept in the returned bytes.
        /// </summary>
        private Result<byte[], DALError> GetData(Stream stream, string password)
        {
            using (var zipStream = new ZipInputStream(stream))
            using (var outFileStream = new MemoryStream())
            {
                // A null or empty password leaves the stream without a password.
                if (!string.IsNullOrEmpty(password))
                {
                    zipStream.Password = password;
                }

                while (true)
                {
                    var item = zipStream.GetNextEntry();

                    // A null entry marks the end of the archive and the only exit from the loop.
                    if (item == null) break;

                    var nstr = zipStream.ReadItem(item);

                    nstr.WriteTo(outFileStream);
                    nstr.Close();
                }

                // Reads the whole buffer from position 0 after writing has left the position at
                // the end.
                var data = outFileStream.ReadBytes(0L, SeekOrigin.Begin);
                outFileStream.Close();

                return new Result<byte[], DALError>(data);
            }
        }
        
        /// <summary>
        /// Reads the archive sequentially. info.txt supplies the registrator description and date,
        /// and every other entry is parsed as UTF-8 text by the caller's importer. The result is
        /// the importer's data with the registrator info attached.
        /// </summary>
        private Result<TData, DALError> Parse<TData>(ITextImporter<TData> importer, Stream stream, string password) where TData : IBaseRegistratorImportData
        {
            using(var zipStream = new ZipInputStream(stream))
            {
                if (!string.IsNullOrEmpty(password))
                {
                    zipStream.Password = password;
                }

                IRegistratorInfo regInfo = null;
                TData data = default;

                while (true)
                {
                    var item = zipStream.GetNextEntry();

                    if (item == null) break;

                    var size = item.Size;

                    var data_bytes = zipStream.ReadItem(item);

                    // The name match is exact and case-sensitive, so info.txt is only recognised
                    // at the archive root.
                    if (item.Name == "info.txt")
                    {
                        using (var sr = new StreamReader(data_bytes, Encoding.UTF8))
                        {

                            var sdate = sr.ReadLine();
                            // The first line must start with the six characters "Date: ", and the
                            // rest must match dd.MM.yyyy exactly. Otherwise ParseExact throws and
                            // the public Read returns ZipReadError.
                            sdate = sdate.Substring("Date: ".Length, sdate.Length - "Date: ".Length);
                            const string parse_format = "dd.MM.yyyy";
                            // Writes the base date field, which later data entries are given
                            // through SetDate.
                            date = DateTime.ParseExact(sdate, parse_format, CultureInfo.InvariantCulture);


                            var devType = sr.ReadLine();
                            // The first 16 characters of the line are dropped and the rest is
                            // kept. A shorter line throws ArgumentOutOfRangeException, and a
                            // missing line gives null and a NullReferenceException, both caught by
                            // Read.
                            devType = devType.Substring(16, devType.Length - 16);

                            var netAddr = sr.ReadLine();
                            netAddr = netAddr.Substring(5, netAddr.Length - 5);

                            var sn = sr.ReadLine();
                            sn = sn.Substring(11, sn.Length - 11);

                            // The fifth line is optional. With only four lines, the registrator
                            // info gets an empty string in its place.
                            if (sr.EndOfStream)
                            {
                                regInfo = new RegistratorInfo(date.Ticks, devType, netAddr, sn, "");
                                // continue leaves the using block, so the reader is disposed and
                                // info.txt is never passed to the data importer.
                                continue;
                            }
                            var regNum = sr.ReadLine();
                            regNum = regNum.Substring(13, regNum.Length - 13);
                            
                            regInfo = new RegistratorInfo(date.Ticks, devType, netAddr, sn, regNum);
                            continue;
                        }
                    }

                    // Until info.txt has been seen, each entry's file name without extension is
                    // given to DefineDate, and a false result rejects the archive. For example,
                    // entry "x/abc.txt" passes "abc". Once info.txt has been read, its date
                    // governs the later entries.
                    if (regInfo == null)
                    {
                        var dateStr = Path.GetFileNameWithoutExtension(item.Name);
                        if (!DefineDate(dateStr))
                        {
                            return new Result<TData, DALError>(DALError.ZipReadError, "Не корректный архив данных");
                        }
                    }


                    using (var sr = new StreamReader(data_bytes, Encoding.UTF8))
                    {
                        (importer as IInnerTextImporter<TData>)?.SetDate(date);
                        var result = importer.Read(sr);
                        if (result.IsError)
                        {
                            // The first failing entry ends the import and its error is returned as
                            // is.
                            return result;
                        }

                        // Each successful entry replaces data, so with several data entries only
                        // the last one's result survives.
                        data = result.Data;
                    }
                }
                // Rejects archives without info.txt, and archives whose info date no longer equals
                // the date field.
                if (regInfo == null || regInfo.DateTime != date.Ticks)
                {
                    return new Result<TData, DALError>(DALError.ZipReadError, "Не корректный архив данных");
                }

                // CopyWithReplace attaches the registrator info, and the cast restores the
                // importer's own data type.
                return new Result<TData, DALError>((TData)data.CopyWithReplace(regInfo));
            }
        }

        /// <summary>
        /// Reads only the info.txt entry by direct lookup. It returns the registrator info, or null
        /// when the entry is missing. It also sets the base date field and reports the format
        /// version and the entry's uncompressed size through its out parameters.
        /// </summary>
        private IRegistratorInfo Prepare(ZipFile zipFile, out int version, out long readBytes)
        {
            version = 1;
            readBytes = 0;

            // ZipFile looks the name up in the archive directory, so entry order does not matter
            // here, unlike the sequential Parse<TData>.
            var item = zipFile.GetEntry("info.txt");
            if (item == null) return null;

            IRegistratorInfo regInfo = null;

            using (var s = zipFile.GetInputStream(item))
            {
                // The uncompressed size of info.txt becomes the starting byte count for progress
                // in the versioned readers.
                readBytes = item.Size;
                var data = s.ReadItem(item);
                using (var sr = new StreamReader(data, Encoding.UTF8))
                {
                    var sdate = sr.ReadLine();
                    sdate = sdate.Substring("Date: ".Length, sdate.Length - "Date: ".Length);
                    const string parse_format = "dd.MM.yyyy";
                    date = DateTime.ParseExact(sdate, parse_format, CultureInfo.InvariantCulture);

                    var devType = sr.ReadLine();
                    devType = devType.Substring(16, devType.Length - 16);

                    var netAddr = sr.ReadLine();
                    netAddr = netAddr.Substring(5, netAddr.Length - 5);

                    var sn = sr.ReadLine();
                    sn = sn.Substring(11, sn.Length - 11);

                    // Four lines mean no registration number and no format line, so version stays
                    // 1.
                    if (sr.EndOfStream)
                    {
                        regInfo = new RegistratorInfo(date.Ticks, devType, netAddr, sn, "");
                    }
                    else
                    {
                        var regNum = sr.ReadLine();
                        regNum = regNum.Substring(13, regNum.Length - 13);

                        regInfo = new RegistratorInfo(date.Ticks, devType, netAddr, sn, regNum);

                        // A fifth line without a sixth also gives version 1. A sixth line "Format:
                        // N" sets version to N when N parses as an integer, so "Format: 3" selects
                        // the version-3 reader, and an unparsable value leaves 1.
                        if (sr.EndOfStream)
                        {
                            version = 1;
                        }
                        else
                        {
                            var format = sr.ReadLine();
                            format = format.Substring("Format: ".Length, format.Length - "Format: ".Length);

                            if (int.TryParse(format, out var result))
                            {
                                version = result;
                            }
                        }
                    }
                }

                data.Close();
            }

            return regInfo;
        }

        /// <summary>
        /// Imports everything; used by the two-argument stream Read.
        /// </summary>
        private Result<IImportDataEx, DALError> Parse(Stream stream, string password)
        {
            return Parse(stream, password, ImportType.all);
        }

        private Result<IImportDataEx, DALError> Parse(Stream stream, string password, ImportType importType)
        {
            // Reset so that the Report calls made during this import start their high-water mark
            // from zero.
            progressIndex = 0;
            
            // ZipFile reads the archive directory and moves the stream. The saved position is
            // restored below so the versioned reader starts where the caller's stream began, which
            // requires a seekable stream.
            var curPos = stream.Position;
            var zipFile = new ZipFile(stream);
            if (!string.IsNullOrEmpty(password))
            {
                zipFile.Password = password;
            }

            // out version writes straight into the instance field, replacing whatever the
            // constructor set.
            var info = Prepare(zipFile, out version, out var firstReadBytes);
            // Both counters start at the size of info.txt and are handed to the reader as bytes
            // already read and as the running total.
            var totalBytes = firstReadBytes;

            var all_data_bytes = firstReadBytes;
            // Prepare builds info from the same date it assigns, so this mainly rejects archives
            // that have no info.txt.
            if (info == null || info.DateTime != date.Ticks)
            {
                return new Result<IImportDataEx, DALError>(DALError.ZipReadError, "Не корректный архив данных");
            }
            stream.Seek(curPos, SeekOrigin.Begin);

            ZipImporterVersion1 importer;

            // Formats 0 and 1 use the version-1 reader and 2 uses version 2. Every other value,
            // including negatives and numbers above 3, falls to the version-3 reader with
            // channelCount.
            switch (version)
            {
                case 0: importer = new ZipImporterVersion1(date, all_data_bytes, totalBytes); break;
                case 1: importer = new ZipImporterVersion1(date, all_data_bytes, totalBytes); break;
                case 2: importer = new ZipImporterVersion2(date, all_data_bytes, totalBytes); break;
                default: importer = new ZipImporterVersion3(date, all_data_bytes, totalBytes, channelCount); break;
            }

            // The reader receives this instance as well as the rewound stream, password, binary
            // flag and token.
            var result = importer.Read(this, stream, importType, password, isBinImportData, token);
            if (result.IsError)
            {
                return result;
            }

            // Sent directly to the sink, bypassing Report's high-water check, so a final 100
            // arrives even if Report already reached it.
            progress?.Report(100);
            // The registrator info comes from Prepare, not from the versioned reader; only data,
            // configuration and events are taken from the reader's result.
            return new Result<IImportDataEx, DALError>(
                new ImportDataEx(
                    info,
                    result.Data.Data,
                    result.Data.DataConf,
                    result.Data.Events));
        }
        
        /// <summary>
        /// Same preparation as the import-type overload, but the channel filter is only used for
        /// format 3 and above.
        /// </summary>
        private Result<IImportDataEx, DALError> Parse(Stream stream, string password, int channelNumber)
        {
            progressIndex = 0;

            var curPos = stream.Position;
            var zipFile = new ZipFile(stream);
            if (!string.IsNullOrEmpty(password))
            {
                zipFile.Password = password;
            }

            var info = Prepare(zipFile, out version, out var firstReadBytes);
            var totalBytes = firstReadBytes;

            var all_data_bytes = firstReadBytes;
            if (info == null || info.DateTime != date.Ticks)
            {
                return new Result<IImportDataEx, DALError>(DALError.ZipReadError, "Не корректный архив данных");
            }
            stream.Seek(curPos, SeekOrigin.Begin);

            // Formats below 3 have no per-channel read here, so the whole archive is imported with
            // ImportType.all. Format 2 falls into default and uses the version-2 reader.
            if (version < 3)
            {
                ZipImporterVersion1 importerOld;
                switch (version)
                {
                    case 0: importerOld = new ZipImporterVersion1(date, all_data_bytes, totalBytes); break;
                    case 1: importerOld = new ZipImporterVersion1(date, all_data_bytes, totalBytes); break;
                    default: importerOld = new ZipImporterVersion2(date, all_data_bytes, totalBytes); break;
                }

                var result_old = importerOld.Read(this, stream, ImportType.all, password, isBinImportData, token);
                if (result_old.IsError)
                {
                    return result_old;
                }

                progress?.Report(100);
                return new Result<IImportDataEx, DALError>(
                    new ImportDataEx(
                        info,
                        result_old.Data.Data,
                        result_old.Data.DataConf,
                        result_old.Data.Events));
            }

            // Format 3 and above always uses the version-3 reader's per-channel Parse instead of
            // Read.
            var importer = new ZipImporterVersion3(date, all_data_bytes, totalBytes, channelCount);
            var result = importer.Parse(this, stream, password, channelNumber, token);
            if (result.IsError)
            {
                return result;
            }

            progress?.Report(100);
            return new Result<IImportDataEx, DALError>(
                new ImportDataEx(
                    info,
                    result.Data.Data,
                    result.Data.DataConf,
                    result.Data.Events));
        }

        /// <summary>
        /// Maps the 0–100 progress of a single item onto the progress of the whole import. It adds
        /// the item's scaled bytes to the bytes of earlier items and passes the sum to Report.
        /// Progress&lt;int&gt; calls OnReport through the synchronization context captured when the
        /// object was created.
        /// </summary>
        private class ZipProgress : Progress<int>
        {
            private ZipImporter zipImporter;
            private readonly long allReadBytes;
            private readonly long itemTotalBytes;
            private readonly long totalBytes;

            public ZipProgress(ZipImporter zipImporter, long allReadBytes, long itemTotalBytes, long totalBytes)
            {
                this.zipImporter = zipImporter;
                this.allReadBytes = allReadBytes;
                this.itemTotalBytes = itemTotalBytes;
                this.totalBytes = totalBytes;
            }

            protected override void OnReport(int value)
            {
                // With 400 bytes already read, a 200-byte item and 1000 bytes in total, a report
                // of 50 gives 100 item bytes. That makes Report(500, 1000), which is 50%.
                var itemReadBytes = value * itemTotalBytes / 100;
                zipImporter.Report(allReadBytes + itemReadBytes, totalBytes);
            }
        }
        
        /// <summary>
        /// Same flow as the single-channel overload, but the version-3 reader receives the whole
        /// channel array. Older formats again ignore the selection.
        /// </summary>
        private Result<IImportDataEx, DALError> Parse(Stream stream, string password, int[] channelNumbers)
        {
            progressIndex = 0;

            var curPos = stream.Position;
            var zipFile = new ZipFile(stream);
            if (!string.IsNullOrEmpty(password))
            {
                zipFile.Password = password;
            }

            var info = Prepare(zipFile, out version, out var firstReadBytes);
            var totalBytes = firstReadBytes;

            var all_data_bytes = firstReadBytes;
            if (info == null || info.DateTime != date.Ticks)
            {
                return new Result<IImportDataEx, DALError>(DALError.ZipReadError, "Не корректный архив данных");
            }
            stream.Seek(curPos, SeekOrigin.Begin);

            if (version < 3)
            {
                ZipImporterVersion1 importerOld;
                switch (version)
                {
                    case 0: importerOld = new ZipImporterVersion1(date, all_data_bytes, totalBytes); break;
                    case 1: importerOld = new ZipImporterVersion1(date, all_data_bytes, totalBytes); break;
                    default: importerOld = new ZipImporterVersion2(date, all_data_bytes, totalBytes); break;
                }

                var result_old = importerOld.Read(this, stream, ImportType.all, password, isBinImportData, token);
                if (result_old.IsError)
                {
                    return result_old;
                }

                progress?.Report(100);
                return new Result<IImportDataEx, DALError>(
                    new ImportDataEx(
                        info,
                        result_old.Data.Data,
                        result_old.Data.DataConf,
                        result_old.Data.Events));
            }

            var importer = new ZipImporterVersion3(date, all_data_bytes, totalBytes, channelCount);
            var result = importer.Parse(this, stream, password, channelNumbers, token);
            if (result.IsError)
            {
                return result;
            }

            progress?.Report(100);
            return new Result<IImportDataEx, DALError>(
                new ImportDataEx(
                    info,
                    result.Data.Data,
                    result.Data.DataConf,
                    result.Data.Events));
        }

        /// <summary>
        /// Decompresses every entry in archive order and returns each as its stored name plus its
        /// content decoded as UTF-8 text, whatever the entry actually holds.
        /// </summary>
        private Result<IEnumerable<IFileData>, DALError> GetFileData(Stream stream, string password)
        {
            List<IFileData> list = new List<IFileData>();
            using (var zipStream = new ZipInputStream(stream))
            {
                if (!string.IsNullOrEmpty(password))
                {
                    zipStream.Password = password;
                }
                while (true)
                {
                    var item = zipStream.GetNextEntry();

                    if (item == null) break;

                    var nstr = zipStream.ReadItem(item);

                    var data = nstr.ReadBytes(0L, SeekOrigin.Begin);

                    // The name is kept exactly as stored, including any folder part, so callers
                    // can tell entries with the same file name in different folders apart.
                    list.Add(new FileData(item.Name, System.Text.Encoding.UTF8.GetString(data)));
                    nstr.Close();
                }
                return new Result<IEnumerable<IFileData>, DALError>(list);
            }
        }

        #endregion Private
    }
}
