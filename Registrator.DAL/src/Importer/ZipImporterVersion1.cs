/*
 * Imports a recording archive from a seekable zip stream in two passes. First, ZipFile looks up
 * the entries that will be imported and adds their sizes to the progress total. Then the stream is
 * rewound and read entry by entry with ZipInputStream. Each entry is copied into memory and
 * passed, by its name, to EventCsvImporter for event.csv, to DataCsvImporter for data.csv, or to
 * DataBinaryImporter for data.bin, depending on the ImportType flags and the binary switch.
 * ZipProgress turns each nested importer's percentage into a byte position, so one progress range
 * covers the whole archive.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Registrator.DAL.Extensions;

namespace Registrator.DAL.Importer
{
    class ZipImporterVersion1 : IZipImporterVersionImporter
    {
        /// <summary>
        /// Passed to both CSV importers unchanged.
        /// </summary>
        protected readonly DateTime date;
        /// <summary>
        /// Bytes already counted by the caller before this archive; progress starts from this
        /// value.
        /// </summary>
        protected readonly long readBytes;
        /// <summary>
        /// Bytes the caller expects besides this archive; the sizes of this archive's entries are
        /// added on top.
        /// </summary>
        protected readonly long totalBytes;

        public ZipImporterVersion1(DateTime date, long readBytes, long totalBytes)
        {
            this.date = date;
            this.readBytes = readBytes;
            this.totalBytes = totalBytes;
            
        }

        /// <summary>
        /// Returns the sum of the uncompressed sizes of the entries that Read will import. A
        /// missing entry counts as 0. Example: data requested as CSV with data.csv of 400 bytes,
        /// plus events with event.csv of 100 bytes, gives 500.
        /// </summary>
        protected virtual long GetTotalBytes(ZipFile zipFile, ImportType importType, bool isBinImportData)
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
                    ZipEntry zipItem = zipFile.GetEntry("data.bin");
                    result += zipItem?.Size ?? 0;
                }
            }

            if (importType.HasFlag(ImportType.@event))
            {
                ZipEntry zipItem = zipFile.GetEntry("event.csv");
                result += zipItem?.Size ?? 0;
            }

            return result;
        }

        public virtual Jalmenex.Base.Result<IImportDataEx, DALError> Read(
            IZipDataImporterProgressor progress, 
            Stream stream, 
            ImportType importType,
            string password,
            bool isBinImportData,
            CancellationToken token)
        {
            long pos = stream.Position;
            // ZipFile reads the archive's central directory, which allows sizes to be looked up
            // before anything is read.
            ZipFile testZipFile = new ZipFile(stream);
            // This lets Close release the ZipFile without closing the caller's stream, which the
            // second pass still needs.
            testZipFile.IsStreamOwner = false;
            if (!String.IsNullOrEmpty(password))
            {
                testZipFile.Password = password;
            }
            long prereadBytes = readBytes;
            // Example: totalBytes 100 and entries summing to 500 give a total of 600, and the
            // first report is readBytes of 600.
            long total = totalBytes + GetTotalBytes(testZipFile, importType, isBinImportData);
            testZipFile.Close();
            
            if (progress != null)
            {
                progress.Report(prereadBytes, total);
            }

            // ZipFile moved the position while reading the directory, so the sequential reader
            // must start again from where the archive began.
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
                    // Cancellation is checked only between entries; inside an entry it depends on
                    // whether the nested importer receives the token.
                    if (token.IsCancellationRequested)
                    {
                        return new Jalmenex.Base.Result<IImportDataEx, DALError>(
                            DALError.Cancel,
                            String.Empty);
                    }

                    // Captured before the entry is read, so it can weight the nested importer's
                    // percentages and advance prereadBytes when the entry is done.
                    long prevValueReads = entry.Size;
                    // Every entry is copied into memory, even one that no branch below uses; that
                    // copy is closed at the end of the loop.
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
                                    totalBytes: total), 
                                date,
                                token);
                            // The StreamReader wraps the entry copy, so disposing the reader also
                            // closes it.
                            Jalmenex.Base.Result<IImportEvent, DALError> importEventResult = eventImporter.Read(sr);
                            
                            if (importEventResult.IsError)
                            {
                                ms.Close();
                                // The first failing entry stops the import, and its error code and
                                // message are passed on unchanged.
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
                    
                    // Only one of the two data branches can run for a given isBinImportData value,
                    // so data.csv is ignored in binary mode and data.bin in CSV mode.
                    if (!isBinImportData && fileName == "data.csv" && importType.HasFlag(ImportType.data))
                    {
                        using (var sr = new StreamReader(ms, Encoding.UTF8))
                        {
                            var dataImporter = new DataCsvImporter(new ZipProgress(progress: progress,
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

                    if (isBinImportData && 
                        importType.HasFlag(ImportType.data) && 
                        fileName == "data.bin")
                    {
                        // The trailing argument is 1 here; Version2 passes 2 and Version3 passes
                        // none.
                        var dataImporter = new DataBinaryImporter(
                            new ZipProgress(progress: progress,
                            allReadBytes: prereadBytes,
                            itemTotalBytes: prevValueReads,
                            totalBytes: total), token, 1);
                        var importDataResult = dataImporter.Read(ms);
                        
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
                    ms.Close();
                }

                // Either part may be null when its entry was missing or its type was not
                // requested; the first constructor argument is always null here.
                return new Jalmenex.Base.Result<IImportDataEx, DALError>(new ImportDataEx(null, impData, importEvent));
            }
        }

        /// <summary>
        /// Wraps the stream extension so that derived importers can copy both ZipInputStream
        /// entries and ZipFile entry streams the same way.
        /// </summary>
        protected MemoryStream ReadItem(Stream zipInputStream, ZipEntry zipEntry)
        {
            return zipInputStream.ReadItem(zipEntry);
        }

        /// <summary>
        /// Forwards a nested importer's 0–100 percentage to the archive-wide byte progressor,
        /// offset by the bytes finished before this entry.
        /// </summary>
        protected class ZipProgress : Progress<int>
        {
            private readonly IZipDataImporterProgressor progress;
            private readonly long allReadBytes;
            private readonly long itemTotalBytes;
            private readonly long totalBytes;

            public ZipProgress(IZipDataImporterProgressor progress, long allReadBytes, long itemTotalBytes, long totalBytes)
            {
                this.progress = progress;
                this.allReadBytes = allReadBytes;
                this.itemTotalBytes = itemTotalBytes;
                this.totalBytes = totalBytes;
            }
            /// <summary>
            /// Overriding OnReport replaces the base Progress behaviour, so each value is forwarded
            /// directly instead of going through the ProgressChanged event.
            /// </summary>
            protected override void OnReport(int value)
            {
                // The multiplication is done in long arithmetic because itemTotalBytes is long.
                // Example: value 50, an entry of 2000 bytes and allReadBytes 1000 give a report of
                // 2000 of totalBytes.
                long takedBytes = (value * itemTotalBytes) / 100;
                progress?.Report(allReadBytes + takedBytes, totalBytes);
            }
        }
    }
}
