/*
 * Imports the third archive layout, where binary data is split into one data_N.bin entry per
 * channel. The full-archive Read sends the CSV entries as before, accepts every data_<integer>.bin
 * entry, and appends the channel results into one ImportData in archive order. The Parse overloads
 * and ParseEvents use ZipFile random access to read only the named channel entries or event.csv.
 * They validate entries before decoding and size the progress range from just those entries.
 * Progress accounting and ZipProgress come from Version1.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Jalmenex.Base;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Extensions;

namespace Registrator.DAL.Importer
{
    class ZipImporterVersion3 : ZipImporterVersion2
    {
        /// <summary>
        /// Upper channel number used only to size the progress total; Read itself accepts any
        /// channel number it finds.
        /// </summary>
        private readonly int channelCount;
        public ZipImporterVersion3(DateTime date, long readBytes, long totalBytes, int channelCount) : base(date, readBytes, totalBytes)
        {
            this.channelCount = channelCount;
        }

        /// <summary>
        /// In binary mode the total is the sum of data_1.bin through data_{channelCount}.bin, with
        /// each missing channel counting as 0. With channelCount 0 no data bytes are counted.
        /// </summary>
        protected override long GetTotalBytes(ZipFile zipFile, ImportType importType, bool isBinImportData)
        {
            long result = 0;
            if (importType.HasFlag(ImportType.data))
            {
                if (!isBinImportData)
                {
                    ZipEntry zipItem = zipFile.GetEntry("data.csv");
                    result += zipItem?.Size ?? 0;
                }
                else
                {
                    for (int i = 1; i <= channelCount; i++)
                    {
                        ZipEntry zipItem = zipFile.GetEntry(String.Format("data_{0}.{1}", i, "bin"));
                        result += zipItem?.Size ?? 0;
                    }
                }
            }

            if (importType.HasFlag(ImportType.@event))
            {
                ZipEntry zipItem = zipFile.GetEntry("event.csv");
                result += zipItem?.Size ?? 0;
            }

            return result;
        }

        /// <summary>
        /// A request for events alone skips the full sequential scan. Any other combination scans
        /// every entry as in the earlier versions.
        /// </summary>
        public override Jalmenex.Base.Result<IImportDataEx, DALError> Read(IZipDataImporterProgressor progress, Stream stream, ImportType importType, string password, bool isBinImportData, CancellationToken token)
        {
            if (importType == ImportType.@event)
            {
                // The ParseEvents result fails if event.csv is absent, whereas the sequential scan
                // would return a null event part.
                return ParseEvents(progress, stream, password, token);
            }
            
            long pos = stream.Position;
            ZipFile testZipFile = new ZipFile(stream);
            if (!String.IsNullOrEmpty(password))
            {
                testZipFile.Password = password;
            }
            long prereadBytes = readBytes;
            long total = totalBytes + GetTotalBytes(testZipFile, importType, isBinImportData);
            
            if (progress != null)
            {
                progress.Report(prereadBytes, total);
            }

            // The sequential reader must start from where the archive began, because ZipFile moved
            // the position while reading the directory.
            stream.Seek(pos, SeekOrigin.Begin);

            using (ZipInputStream zipInputStream = new ZipInputStream(stream))
            { 
                if (!String.IsNullOrEmpty(password))
                {
                    zipInputStream.Password = password;
                }

                IImportData impData = null;
                IImportEvent importEvent = null;

                ZipEntry entry;
                while ((entry = zipInputStream.GetNextEntry()) != null)
                {
                    if (token.IsCancellationRequested)
                    {
                        return new Jalmenex.Base.Result<IImportDataEx, DALError>(
                            DALError.Cancel,
                            String.Empty);
                    }

                    long prevValueReads = entry.Size;
                    MemoryStream ms = ReadItem(zipInputStream, entry);

                    string fileName = entry.Name;
                    // event.csv
                    if (fileName == "event.csv" && importType.HasFlag(ImportType.@event))
                    {
                        using (var sr = new StreamReader(ms, Encoding.UTF8))
                        {
                            var eventImporter = new EventCsvImporter(new ZipProgress(
                                    progress: progress,
                                    allReadBytes: prereadBytes,
                                    itemTotalBytes: prevValueReads,
                                    totalBytes: total)
                                ,date,
                                token);
                            Jalmenex.Base.Result<IImportEvent, DALError> importEventResult = eventImporter.Read(sr);
                            
                            if (importEventResult.IsError)
                            {
                                ms.Close();
                                return new Jalmenex.Base.Result<IImportDataEx, DALError>(importEventResult.ErrorCode, importEventResult.Message);
                            }
                            importEvent = importEventResult.Data;
                            prereadBytes += prevValueReads;
                            if (progress != null)
                            {
                                progress.Report(prereadBytes, total);
                            }
                        }
                    }
                    
                    if (!isBinImportData && fileName == "data.csv" && importType.HasFlag(ImportType.data))
                    {
                        using (var sr = new StreamReader(ms, Encoding.UTF8))
                        {
                            var dataImporter = new DataCsvImporter(
                                new ZipProgress(
                                    progress: progress,
                                    allReadBytes: prereadBytes,
                                    itemTotalBytes: prevValueReads,
                                    totalBytes: total),
                                date, true);
                            Jalmenex.Base.Result<IImportData, DALError> importDataResult = dataImporter.Read(sr);
                            
                            if (importDataResult.IsError)
                            {
                                ms.Close();
                                return new Jalmenex.Base.Result<IImportDataEx, DALError>(importDataResult.ErrorCode, importDataResult.Message);
                            }
                            impData = importDataResult.Data;
                            prereadBytes += prevValueReads;
                            
                            if (progress != null)
                            {
                                progress.Report(prereadBytes, total);
                            }
                        }
                    }
                    
                    // This branch is reached for every entry when binary data is requested; the
                    // name checks below pick out the channel files.
                    if (isBinImportData && importType.HasFlag(ImportType.data))
                    {
                        string entryEnd = ".bin";
                        // This checks for the prefix "data_" at position 0 and for ".bin" as the
                        // suffix.
                        if (fileName.IndexOf("data_") == 0 && 
                            fileName.LastIndexOf(entryEnd) == fileName.Length - entryEnd.Length)
                        {
                            int chanelNumber;
                            // The digits between the prefix and suffix are cut out. Example:
                            // "data_12.bin" has length 11, so Substring(5, 2) gives "12". A name
                            // such as "data_.bin" or "data_x.bin" fails to parse and its entry is
                            // skipped.
                            if (int.TryParse(fileName.Substring(5, fileName.Length - entryEnd.Length - 5),
                                out chanelNumber))
                            {
                                var dataImporter = new DataBinaryImporter(new ZipProgress(progress: progress,
                                    allReadBytes: prereadBytes,
                                    itemTotalBytes: prevValueReads,
                                    totalBytes: total), token);
                                var importDataResult = dataImporter.Read(ms);
                                if (importDataResult.IsError)
                                {
                                    ms.Close();
                                    return new Jalmenex.Base.Result<IImportDataEx, DALError>(importDataResult.ErrorCode, importDataResult.Message);
                                }

                                // The first channel's result is kept as is. Each later channel is
                                // appended to copies of the Data and DataConf sequences gathered
                                // so far, so channels appear in archive order.
                                if (impData == null)
                                {
                                    impData = importDataResult.Data;
                                }
                                else
                                {
                                    var dataList = impData.Data.ToList();
                                    var dataConfList = impData.DataConf.ToList();
                                    dataList.AddRange(importDataResult.Data.Data);
                                    dataConfList.AddRange(importDataResult.Data.DataConf);

                                    // The merged object is built with null first and last
                                    // arguments, whatever the first channel's own object held.
                                    impData = new ImportData(null, dataList, dataConfList, null);
                                }
                                prereadBytes += prevValueReads;
                                if (progress != null)
                                {
                                    progress.Report(prereadBytes, total);
                                }
                            }
                        }
                    }

                    ms.Close();
                }
                return new Jalmenex.Base.Result<IImportDataEx, DALError>(new ImportDataEx(null, impData, importEvent));
            }
        }
        
        /// <summary>
        /// Reads a single channel's data_N.bin directly through ZipFile, without scanning the rest
        /// of the archive. The progress range covers only that entry.
        /// </summary>
        internal virtual Jalmenex.Base.Result<IImportDataEx, DALError> Parse(
            IZipDataImporterProgressor progress, 
            Stream stream,
            string password,
            int channelNumber, 
            CancellationToken token)
        {
            ZipFile testZipFile = new ZipFile(stream);
            if (!String.IsNullOrEmpty(password))
            {
                testZipFile.Password = password;
            }

            string entryName = String.Format("data_{0}.{1}", channelNumber, "bin");
            
            ZipEntry entry = testZipFile.GetEntry(entryName);
            if (entry == null)
            {
                // A missing channel entry is an error here, unlike in the full scan, where it
                // would simply be absent from the result.
                return new Jalmenex.Base.Result<IImportDataEx, DALError>(DALError.ZipChannelReadError, "Отсутствует файл данных для канала");
            }

            long prereadBytes = readBytes;
            // Example: totalBytes 0 and an entry of 800 bytes give the range 0..800.
            long total = totalBytes + entry.Size;
            
            if (progress != null)
            {
                progress.Report(prereadBytes, total);
            }

            // GetInputStream yields the entry's decompressed content, which is copied into memory
            // before decoding.
            using (Stream zipStream = testZipFile.GetInputStream(entry))
            { 
                long prevValueReads = entry.Size;
                MemoryStream ms = ReadItem(zipStream, entry);

                var dataImporter = new DataBinaryImporter(new ZipProgress(progress: progress,
                    allReadBytes: prereadBytes,
                    itemTotalBytes: prevValueReads,
                    totalBytes: total), token);
                
                var importDataResult = dataImporter.Read(ms);
                if (importDataResult.IsError)
                {
                    ms.Close();
                    return new Jalmenex.Base.Result<IImportDataEx, DALError>(importDataResult.ErrorCode, importDataResult.Message);
                }

                IImportData impData = importDataResult.Data;
                prereadBytes += prevValueReads;
                if (progress != null)
                {
                    progress.Report(prereadBytes, total);
                }

                ms.Close();
                // The result carries only data; its event part is null.
                return new Jalmenex.Base.Result<IImportDataEx, DALError>(new ImportDataEx(null, impData, null));
            }
        }
        
        /// <summary>
        /// Reads several channels' data_N.bin entries directly and merges their results in the
        /// order the numbers are given.
        /// </summary>
        internal virtual Jalmenex.Base.Result<IImportDataEx, DALError> Parse(
            IZipDataImporterProgressor progress, 
            Stream stream,
            string password,
            int[] channelNumbers, 
            CancellationToken token)
        {
            ZipFile testZipFile = new ZipFile(stream);
            if (!String.IsNullOrEmpty(password))
            {
                testZipFile.Password = password;
            }

            long prereadBytes = readBytes;
            long total = totalBytes;
            
            // The first pass checks that every requested channel exists before anything is
            // decoded, so one missing number fails the call with no partial work. It also sums the
            // sizes to fix the progress total.
            foreach (int channelNumber in channelNumbers)
            {
                var entryName = String.Format("data_{0}.{1}", channelNumber, "bin");
                ZipEntry tmpEntry = testZipFile.GetEntry(entryName);
                if (tmpEntry == null)
                {
                    return new Jalmenex.Base.Result<IImportDataEx, DALError>(DALError.ZipChannelReadError, "Отсутствует файл данных для канала");
                }
                // A duplicated channel number is counted twice here and is also read and appended
                // twice in the second pass.
                total += tmpEntry.Size;
            }

            IImportData impData = null;
            // An empty array skips both loops, and the result then carries null data.
            foreach (int channelNumber in channelNumbers)
            {
                var entryName = String.Format("data_{0}.{1}", channelNumber, "bin");
                ZipEntry entry = testZipFile.GetEntry(entryName);
                if (entry == null)
                {
                    return new Jalmenex.Base.Result<IImportDataEx, DALError>(DALError.ZipChannelReadError, "Отсутствует файл данных для канала");
                }
                
                // Each channel's report starts where the previous channel finished. Example:
                // channels of 300 and 500 bytes with readBytes 0 report 0, 300 and then 800 of
                // 800.
                if (progress != null)
                {
                    progress.Report(prereadBytes, total);
                }

                using (Stream zipStream = testZipFile.GetInputStream(entry))
                { 
                    long prevValueReads = entry.Size;
                    MemoryStream ms = ReadItem(zipStream, entry);

                    var dataImporter = new DataBinaryImporter(new ZipProgress(progress: progress,
                        allReadBytes: prereadBytes,
                        itemTotalBytes: prevValueReads,
                        totalBytes: total), token);
                    
                    var importDataResult = dataImporter.Read(ms);
                    if (importDataResult.IsError)
                    {
                        ms.Close();
                        return new Jalmenex.Base.Result<IImportDataEx, DALError>(importDataResult.ErrorCode, importDataResult.Message);
                    }
                    // The merge works as in Read: the first result is kept, and later ones are
                    // appended to list copies in a new ImportData.
                    if (impData == null)
                    {
                        impData = importDataResult.Data;
                    }
                    else
                    {
                        var dataList = impData.Data.ToList();
                        var dataConfList = impData.DataConf.ToList();
                        dataList.AddRange(importDataResult.Data.Data);
                        dataConfList.AddRange(importDataResult.Data.DataConf);

                        impData = new ImportData(null, dataList, dataConfList, null);
                    }
                    prereadBytes += prevValueReads;
                    if (progress != null)
                    {
                        progress.Report(prereadBytes, total);
                    }

                    ms.Close();
                }
            }
            return new Jalmenex.Base.Result<IImportDataEx, DALError>(new ImportDataEx(null, impData, null));
        }
        
        /// <summary>
        /// Reads only event.csv through ZipFile random access. Read uses this path when events
        /// alone are requested.
        /// </summary>
        internal virtual Jalmenex.Base.Result<IImportDataEx, DALError> ParseEvents(
            IZipDataImporterProgressor progress, 
            Stream stream,
            string password,
            CancellationToken token)
        {
            ZipFile testZipFile = new ZipFile(stream);
            if (!String.IsNullOrEmpty(password))
            {
                testZipFile.Password = password;
            }

            ZipEntry entry = testZipFile.GetEntry("event.csv");
            if (entry == null)
            {
                // A missing event log is reported with the same ZipChannelReadError code that is
                // used for missing channel files.
                return new Jalmenex.Base.Result<IImportDataEx, DALError>(DALError.ZipChannelReadError, "Отсутствует файл журнала событий");
            }

            long prereadBytes = readBytes;
            // Only event.csv is counted in the total, so progress runs from readBytes to
            // totalBytes plus its size.
            long total = totalBytes + entry.Size;
            
            if (progress != null)
            {
                progress.Report(prereadBytes, total);
            }

            using (Stream zipStream = testZipFile.GetInputStream(entry))
            { 
                long prevValueReads = entry.Size;
                MemoryStream ms = ReadItem(zipStream, entry);

                using (var sr = new StreamReader(ms, Encoding.UTF8))
                {
                    var eventImporter = new EventCsvImporter(new ZipProgress(
                            progress: progress,
                            allReadBytes: prereadBytes,
                            itemTotalBytes: prevValueReads,
                            totalBytes: total), 
                        date,
                        token);
                    Jalmenex.Base.Result<IImportEvent, DALError> importEventResult = eventImporter.Read(sr);
                            
                    if (importEventResult.IsError)
                    {
                        ms.Close();
                        return new Jalmenex.Base.Result<IImportDataEx, DALError>(importEventResult.ErrorCode, importEventResult.Message);
                    }
                    IImportEvent importEvent = importEventResult.Data;
                    prereadBytes += prevValueReads;
                    if (progress != null)
                    {
                        progress.Report(prereadBytes, total);
                    }

                    ms.Close();
                    // The result carries only events; its data part is null.
                    return new Jalmenex.Base.Result<IImportDataEx, DALError>(new ImportDataEx(null, null, importEvent));
                }
            }
        }
    }
}
