/*
 * Builds ZIP archives with SharpZipLib from files on disk, from a ready stream, or from the output
 * of one or more text exporters, with an optional password. When registrator info is present, an
 * info.txt entry is added that holds the date, serial number, MAC, software version, device name
 * and this exporter's version value. It is written either straight into the archive by
 * AddInfoToMemory or as a temporary file next to the target by AddInfoToFile. In the
 * isMemory=false overloads, exporters write temporary files, which are zipped through the
 * file-list Export and then deleted. Each successful call sets FileName to the archive name and
 * returns the size of the output, and several overloads also record timings in seconds.
 */
using Jalmenex.Base;
using Jalmenex.Base.Extensions;
using Registrator.DAL.Db.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace Registrator.DAL.Exporter
{
    public class BaseZipExporter : IBaseZipExporter
    {
        protected const string FileExt = "zip";
        /// <summary>
        /// Joined with Path.Combine to the relative names in the file-based Export overloads; when
        /// it is empty, names are used unchanged.
        /// </summary>
        protected readonly string rootDir;
        protected readonly IRegistratorInfo registratorInfo;

        /// <summary>
        /// Measured in seconds with DateTime.Now. Each overload sets only some of these three, so a
        /// value from an earlier call can remain.
        /// </summary>
        public double ExportDuration { get; protected internal set; }
        public double ZipAddEntryDuration { get; protected internal set; }
        public double ZipCloseDuration { get; protected internal set; }

        /// <summary>
        /// Written as the last line of info.txt; it is 3 unless the second constructor supplies
        /// another value.
        /// </summary>
        protected readonly int version = 0x03;
        public BaseZipExporter(IRegistratorInfo registratorInfo, string rootDir = "")
        {
            this.registratorInfo = registratorInfo;
            this.rootDir = rootDir;
        }

        public BaseZipExporter(IRegistratorInfo registratorInfo, int version, string rootDir = "")
        {
            this.registratorInfo = registratorInfo;
            this.version = version;
            this.rootDir = rootDir;
        }

        /// <summary>
        /// Virtual, so a subclass can replace the file-system existence check used for every source
        /// file.
        /// </summary>
        protected virtual bool CheckFileExist(string fileName)
        {
            return File.Exists(fileName);
        }

        protected virtual void DeleteTempFile(string fileName)
        {
            // Null or empty names are ignored, so callers can pass the null that AddInfoToFile
            // returns when there is no registrator info.
            if (string.IsNullOrEmpty(fileName))
                return;
            File.Delete(fileName);
        }

        public string FileName { get; protected internal set; }

        /// <summary>
        /// Zips one existing file. The checks run in this order: empty name, existence under
        /// rootDir, then empty zipPath, so a missing source is reported before a bad archive name.
        /// The entry uses only the file's name, without its directory.
        /// </summary>
        public DALResult Export(string fileName, string password, string zipPath)
        {
            if (string.IsNullOrEmpty(fileName))
                return new DALResult(DALError.ZipWriteError, "Не корректное имя файла");

            var fullFileName = string.IsNullOrEmpty(rootDir) ? 
                fileName :
                Path.Combine(rootDir, fileName);

            if (!CheckFileExist(fullFileName))
                return new DALResult(DALError.ZipWriteError, 
                    string.Format("Не существует файла с именем {0}", fileName));

            if (string.IsNullOrEmpty(zipPath))
                return new DALResult(DALError.ZipError, "Не корректное имя файла");

            // Any extension counts: out/rec becomes out/rec.zip, while out/rec.dat is used as it
            // is.
            FileName = Path.HasExtension(zipPath) ? zipPath : string.Format("{0}.{1}", zipPath, FileExt);

            using (ZipFile zip = ZipFile.Create(FileName))
            {
                try
                {
                    zip.BeginUpdate();
                    // Here the password is assigned even when it is null or empty; the other
                    // overloads set it only when it is non-empty.
                    zip.Password = password;
                    zip.Add(fullFileName, Path.GetFileName(fullFileName));
                    // Entries added between BeginUpdate and CommitUpdate are written only at
                    // commit. Only IOException and ObjectDisposedException become error results;
                    // other exceptions propagate.
                    zip.CommitUpdate();

                    zip.Close();
                }
                catch (ObjectDisposedException ode)
                {
                    return new DALResult(DALError.ZipWriteError, ode.Message);
                }
                catch (IOException ex)
                {
                    return new DALResult(DALError.ZipWriteError, ex.Message);
                }
            }

            // The size is read from disk after the using block has disposed the archive.
            return new DALResult((int)new FileInfo(FileName).Length);
        }

        /// <summary>
        /// Zips every listed file that exists and silently skips null, empty or missing names; the
        /// call fails only when none was added. Example: for info.txt, an empty name, a missing
        /// data.csv and an existing data.json, the archive holds info.txt and data.json.
        /// </summary>
        public DALResult Export(IEnumerable<string> fileNames, string password, string zipPath)
        {
            if (string.IsNullOrEmpty(zipPath))
                return new DALResult(DALError.ZipError, "Не корректное имя файла");

            FileName = Path.HasExtension(zipPath) ? zipPath : string.Format("{0}.{1}", zipPath, FileExt);
            using (ZipFile zip = ZipFile.Create(FileName))
            {
                try
                {
                    var start = DateTime.Now;
                    zip.BeginUpdate();
                    if (!string.IsNullOrEmpty(password))
                        zip.Password = password;

                    var isAdded = false;
                    foreach (var fileName in fileNames)
                    {
                        if (string.IsNullOrEmpty(fileName))
                            continue;
                        var fullFileName = string.IsNullOrEmpty(rootDir) ? fileName :
                            Path.Combine(rootDir, fileName);

                        if (CheckFileExist(fullFileName))
                        {
                            zip.Add(fullFileName, Path.GetFileName(fullFileName));
                            isAdded = true;
                        }
                    }
                    // Covers only queuing the entries; the data is written at CommitUpdate, which
                    // is counted in ZipCloseDuration.
                    ZipAddEntryDuration = (DateTime.Now - start).TotalSeconds;

                    start = DateTime.Now;

                    // This check comes after the timing, so ZipAddEntryDuration is set even when
                    // the call fails because nothing was added.
                    if (!isAdded)
                        return new DALResult(DALError.ZipWriteError, "В архив ни один файл не добавлен");

                    zip.CommitUpdate();

                    zip.Close();
                    ZipCloseDuration = (DateTime.Now - start).TotalSeconds;
                }
                catch (ObjectDisposedException ode)
                {
                    return new DALResult(DALError.ZipWriteError, ode.Message);
                }
                catch (IOException ex)
                {
                    return new DALResult(DALError.ZipWriteError, ex.Message);
                }
            }

            return new DALResult((int)new FileInfo(FileName).Length);
        }

        /// <summary>
        /// Writes a zip file holding info.txt, if there is registrator info, and one entry copied
        /// from the caller's stream. The entry is named fileName, or the zip path's base name when
        /// fileName is absent, with type as its extension. Example: zipPath out/rec, type csv and
        /// no fileName give the archive out/rec.zip with the entry rec.csv.
        /// </summary>
        public DALResult Export(Stream stream, string type, string password, string zipPath, string fileName = null)
        {
            if (string.IsNullOrEmpty(zipPath))
                return new DALResult(DALError.ZipError, "Не корректное имя файла");

            var zipName = Path.GetFileNameWithoutExtension(zipPath);

            FileName = Path.HasExtension(zipPath) ?
                zipPath : string.Format("{0}.{1}", zipPath, FileExt);

            var start = DateTime.Now;
            // File.Create overwrites an existing archive. The nested usings close the zip stream
            // and then the file, which finishes the archive before its length is read.
            using (var fileStream = File.Create(FileName))
            {
                using (var zip = new ZipOutputStream(fileStream))
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(password))
                            zip.Password = password;

                        var zipStart = DateTime.Now;

                        AddInfoToMemory(zip);

                        ExportDuration = (DateTime.Now - zipStart).TotalSeconds;

                        zipStart = DateTime.Now;
                        var buf = GetBuffer(stream);

                        // The source must be seekable: it is rewound to the start and its whole
                        // Length is declared as the entry size.
                        stream.Seek(0, SeekOrigin.Begin);
                        var entry = new ZipEntry(string.Format("{0}.{1}", 
                            string.IsNullOrEmpty(fileName) ? zipName : fileName, type))
                        {
                            DateTime = DateTime.Now,
                            Size = stream.Length
                        };

                        zip.PutNextEntry(entry);
                        StreamUtils.Copy(stream, zip, buf);

                        zip.CloseEntry();
                        ZipAddEntryDuration = (DateTime.Now - zipStart).TotalSeconds;
                        // Resetting start here makes ZipCloseDuration cover the disposal of the
                        // zip and file streams; it is not recorded when an error is returned.
                        start = DateTime.Now;
                    }
                    catch (ObjectDisposedException ode)
                    {
                        return new DALResult(DALError.ZipWriteError, ode.Message);
                    }
                    catch (IOException ex)
                    {
                        return new DALResult(DALError.ZipWriteError, ex.Message);
                    }
                    catch (Exception ex)
                    {
                        return new DALResult(DALError.ZipWriteError, ex.Message);
                    }
               }
            }

            ZipCloseDuration = (DateTime.Now - start).TotalSeconds;

            return new DALResult((int)new FileInfo(FileName).Length);
        }

        /// <summary>
        /// Builds the archive in a MemoryStream through InnerExport and then copies it to
        /// outStream. Finish must come before the copy so that the rest of the archive data is
        /// already in the buffer. The count returned is outStream's total Length.
        /// </summary>
        public DALResult Export(Stream stream, string type, string password, Stream outStream, string zipName)
        {
            using (var outMemory = new MemoryStream())
            {
                var result = InnerExport(stream, type, password, outMemory, zipName);
                if (result.IsError)
                    return DALResult.ConvertErrorResult(result);

                result.Data.Finish();
                outMemory.CopyStream(outStream);

                var start = DateTime.Now;
                // Closing after the copy keeps outMemory readable until its content has reached
                // outStream.
                result.Data.Close();
                ZipCloseDuration = (DateTime.Now - start).TotalSeconds;

                return new DALResult((int)outStream.Length);
            }
        }

        /// <summary>
        /// Wraps the password in a ZipExportConf with no inner export configuration and delegates
        /// to the next overload.
        /// </summary>
        public DALResult Export<TData>(ITextExporter<TData> exporter,
            TData data, 
            string password, 
            string zipPath, 
            bool isMemory = true) where TData : IBaseExportData
        {
            return Export(exporter, data, new ZipExportConf<IExportConf>(null, password), zipPath, isMemory);
        }

        /// <summary>
        /// Zips one text exporter's output. With isMemory set, the exporter writes into a
        /// MemoryStream that becomes the entry data.&lt;Type&gt;, placed after info.txt. Otherwise
        /// the exporter writes a file next to zipPath, which is zipped with info.txt through the
        /// file-list Export and then deleted.
        /// </summary>
        public DALResult Export<TData>(ITextExporter<TData> exporter, 
            TData data,
            IZipExportConf<IExportConf> conf,
            string zipPath,
            bool isMemory = true) where TData : IBaseExportData
        {
            if (isMemory)
            {
                if (string.IsNullOrEmpty(zipPath))
                    return new DALResult(DALError.ZipError, "Не корректное имя файла");

                FileName = Path.HasExtension(zipPath) ?
                    zipPath : string.Format("{0}.{1}", zipPath, FileExt);
                var start = DateTime.Now;
                using (var fileStream = File.Create(FileName))
                {
                    using (var zip = new ZipOutputStream(fileStream))
                    {
                        try
                        {
                            if (conf != null && !string.IsNullOrEmpty(conf.Password))
                                zip.Password = conf.Password;

                            var zipStart = DateTime.Now;

                            AddInfoToMemory(zip);


                            var outStream = new MemoryStream();
                            // The name is set before writing, so a writer that keeps a non-empty
                            // FileName, as BaseJsonExporter does, leaves this entry name
                            // unchanged.
                            exporter.FileName = string.Format("data.{0}", exporter.Type);
                            // Disposing this writer at the end of the block also closes outStream,
                            // after its content has been copied into the archive.
                            using (var sw = new StreamWriter(outStream, Encoding.UTF8))
                            {
                                var dalRes = exporter.Write(sw, data, 
                                    conf != null ? conf.Conf : null);

                                if (dalRes.IsError)
                                    return dalRes;

                                // ExportDuration covers info.txt and the exporter's write, not the
                                // copy into the archive.
                                ExportDuration = (DateTime.Now - zipStart).TotalSeconds;

                                zipStart = DateTime.Now;
                                var buf = GetBuffer(outStream);

                                // Rewinding is needed because the exporter leaves the position at
                                // the end of what it wrote.
                                outStream.Seek(0, SeekOrigin.Begin);
                                var entry = new ZipEntry(exporter.FileName)
                                {
                                    DateTime = DateTime.Now,
                                    Size = outStream.Length
                                };

                                zip.PutNextEntry(entry);
                                StreamUtils.Copy(outStream, zip, buf);

                                zip.CloseEntry();
                            }

                            ZipAddEntryDuration = (DateTime.Now - zipStart).TotalSeconds;
                            start = DateTime.Now;
                        }
                        catch (ObjectDisposedException ode)
                        {
                            return new DALResult(DALError.ZipWriteError, ode.Message);
                        }
                        catch (IOException ex)
                        {
                            return new DALResult(DALError.ZipWriteError, ex.Message);
                        }
                        catch (Exception ex)
                        {
                            return new DALResult(DALError.ZipWriteError, ex.Message);
                        }
                    }
                }

                ZipCloseDuration = (DateTime.Now - start).TotalSeconds;
                
                return new DALResult((int)new FileInfo(FileName).Length);
            }
            else
            {
                // Base path for the exporter: zipPath without its extension, in the same folder;
                // out/rec.zip gives out/rec. The exporter reports the file it actually wrote
                // through FileName.
                var fileName = Path.Combine(Path.GetDirectoryName(zipPath), 
                    Path.GetFileNameWithoutExtension(zipPath));

                var start = DateTime.Now;
                // info.txt is written next to the archive before exporting; when there is no
                // registrator info this is null and it is left out of the list.
                var infoFileName = AddInfoToFile(zipPath);
                var dalRes = exporter.Write(fileName, data, conf != null ? conf.Conf : null);

                ExportDuration = (DateTime.Now - start).TotalSeconds;

                if (dalRes.IsError)
                {
                    // On failure the exporter's output file is removed, provided its FileName was
                    // set.
                    DeleteTempFile(exporter.FileName);
                    return dalRes;
                }

                var fileNames = new List<string>();
                if (!string.IsNullOrEmpty(infoFileName))
                    fileNames.Add(infoFileName);

                fileNames.Add(exporter.FileName);
                // The password comes from conf; a null conf means no password.
                dalRes = Export(fileNames, conf != null ? conf.Password : null, zipPath);

                // Both temporary files are deleted whether or not zipping succeeded.
                DeleteTempFile(infoFileName);
                DeleteTempFile(exporter.FileName);

                return dalRes;
            }

        }

        /// <summary>
        /// Wraps the password in a ZipExportConf with no inner configuration and delegates to the
        /// overload for several exporters.
        /// </summary>
        public DALResult Export<TData>(IEnumerable<ITextExporter<TData>> exporters,
            TData data,
            string password,
            string zipPath,
            bool isMemory = true) where TData : IBaseExportData
        {
            return Export(exporters, data, new ZipExportConf<IExportConf>(null, password), zipPath, isMemory);
        }

        /// <summary>
        /// Puts several exporters' output into one archive, one entry per exporter, with the same
        /// memory and file split as the single-exporter overload. Exporters of the same Type
        /// produce the same entry name data.&lt;Type&gt;.
        /// </summary>
        public DALResult Export<TData>(IEnumerable<ITextExporter<TData>> exporters, 
            TData data,
            IZipExportConf<IExportConf> conf,
            string zipPath,
            bool isMemory = true) where TData : IBaseExportData
        {
            if (isMemory)
            {
                if (string.IsNullOrEmpty(zipPath))
                    return new DALResult(DALError.ZipError, "Не корректное имя файла");

                FileName = Path.HasExtension(zipPath) ?
                    zipPath : string.Format("{0}.{1}", zipPath, FileExt);

                using (var fileStream = File.Create(FileName))
                {
                    using (var zip = new ZipOutputStream(fileStream))
                    {
                        try
                        {
                            if (conf != null && !string.IsNullOrEmpty(conf.Password))
                                zip.Password = conf.Password;

                            AddInfoToMemory(zip);

                            var isAdded = false;
                            // An exporter error ends the call at once, and later exporters are not
                            // run.
                            foreach (var exporter in exporters)
                            {
                                var outStream = new MemoryStream();

                                exporter.FileName = string.Format("data.{0}", exporter.Type);
                                using (var sw = new StreamWriter(outStream, Encoding.UTF8))
                                {
                                    var dalRes = exporter.Write(sw, data, 
                                        conf != null ? conf.Conf : null);

                                    if (dalRes.IsError)
                                        return dalRes;

                                    var buf = GetBuffer(outStream);

                                    outStream.Seek(0, SeekOrigin.Begin);
                                    var entry = new ZipEntry(exporter.FileName)
                                    {
                                        DateTime = DateTime.Now,
                                        Size = outStream.Length
                                    };

                                    zip.PutNextEntry(entry);
                                    StreamUtils.Copy(outStream, zip, buf);

                                    isAdded = true;
                                    zip.CloseEntry();
                                }
                            }

                            // An empty exporters sequence leaves only info.txt, if any, and
                            // produces this error.
                            if (!isAdded)
                                return new DALResult(DALError.ZipWriteError, "В архив ни один файл не добавлен");

                            // The zip stream is closed first, so this length covers the finished
                            // archive.
                            zip.Close();
                            return new DALResult((int)new FileInfo(FileName).Length);
                        }
                        catch (ObjectDisposedException ode)
                        {
                            return new DALResult(DALError.ZipWriteError, ode.Message);
                        }
                        catch (IOException ex)
                        {
                            return new DALResult(DALError.ZipWriteError, ex.Message);
                        }
                        catch (Exception ex)
                        {
                            return new DALResult(DALError.ZipWriteError, ex.Message);
                        }
                    }
                }
            }
            else
            {
                // Every exporter receives the same base path, and the names they set in FileName
                // are collected only after all of them have written.
                var infoFileName = AddInfoToFile(zipPath);
                var fileName = Path.Combine(Path.GetDirectoryName(zipPath), 
                    Path.GetFileNameWithoutExtension(zipPath));

                // Exporters are enumerated twice, so the sequence must yield the same objects,
                // with FileName still set, on the second pass.
                foreach (var exp in exporters)
                {
                    var dalRes = exp.Write(fileName, data, conf != null ? conf.Conf : null);
                    if (dalRes.IsError)
                    {
                        DeleteTempFile(exp.FileName);
                        return dalRes;
                    }
                }

                var fileNames = new List<string>();
                if (!string.IsNullOrEmpty(infoFileName))
                    fileNames.Add(infoFileName);

                foreach (var exp in exporters)
                {
                    fileNames.Add(exp.FileName);
                }

                var res = Export(fileNames, conf != null ? conf.Password : null, zipPath);

                // infoFileName is also in fileNames, so it reaches DeleteTempFile twice;
                // File.Delete does not throw when the file is already gone.
                DeleteTempFile(infoFileName);
                foreach (var fn in fileNames)
                {
                    DeleteTempFile(fn);
                }
                return res;
            }
        }

        /// <summary>
        /// Writes info.txt and the stream's entry into outStream and returns the still-open
        /// ZipOutputStream, on which the caller must call Finish and then Close. The entry is named
        /// zipName's base name plus type, so rec.zip with type csv gives rec.csv.
        /// </summary>
        private Result<ZipOutputStream, DALError> InnerExport(Stream stream, 
            string type, 
            string password, 
            Stream outStream, 
            string zipName)
        {
            if (string.IsNullOrEmpty(zipName))
                return new Result<ZipOutputStream, DALError>(DALError.ZipError, "Не корректное имя файла");

            var name = Path.GetFileNameWithoutExtension(zipName);

            FileName = Path.HasExtension(zipName) ? 
                zipName : string.Format("{0}.{1}", zipName, FileExt);

            ZipOutputStream zip = new ZipOutputStream(outStream);
            try
            {
                if (!string.IsNullOrEmpty(password))
                    zip.Password = password;

                var start = DateTime.Now;

                AddInfoToMemory(zip);

                ExportDuration = (DateTime.Now - start).TotalSeconds;

                start = DateTime.Now;
                // The buffer is at least 2048 bytes and otherwise the size of the whole stream.
                var buf = GetBuffer(stream);

                stream.Seek(0, SeekOrigin.Begin);
                var entry = new ZipEntry(string.Format("{0}.{1}", name, type))
                {
                    DateTime = DateTime.Now,
                    Size = stream.Length
                };

                zip.PutNextEntry(entry);
                StreamUtils.Copy(stream, zip, buf);

                zip.CloseEntry();
                ZipAddEntryDuration = (DateTime.Now - start).TotalSeconds;
            }
            catch (ObjectDisposedException ode)
            {
                return new Result<ZipOutputStream, DALError>(DALError.ZipWriteError, ode.Message);
            }
            catch (IOException ex)
            {
                return new Result<ZipOutputStream, DALError>(DALError.ZipWriteError, ex.Message);
            }
            catch (Exception ex)
            {
                return new Result<ZipOutputStream, DALError>(DALError.ZipWriteError, ex.Message);
            }

            return new Result<ZipOutputStream, DALError>(zip);
        }

        /// <summary>
        /// Adds info.txt to an open ZipOutputStream from text built in memory as UTF-8, and does
        /// nothing when registratorInfo is null. It opens and closes its own entry, so the stream
        /// is ready for the next entry afterwards.
        /// </summary>
        internal protected void AddInfoToMemory(ZipOutputStream zip)
        {
            if (registratorInfo == null)
                return;

            var entryName = "info.txt";
            using (var fileStream = new MemoryStream())
            {
                using (StreamWriter file = new StreamWriter(
                    fileStream, Encoding.UTF8))
                {
                    // DateTime is a tick count passed to the DateTime(long) constructor, so a
                    // value outside DateTime's tick range throws here.
                    var dateStr = new DateTime(registratorInfo.DateTime).ToDateString();
                    file.WriteLine(string.Format("Дата: {0}", dateStr));
                    file.WriteLine(string.Format("Серийный номер: {0}", registratorInfo.SerialNumber));
                    file.WriteLine(string.Format("МАС: {0}", registratorInfo.Mac));
                    file.WriteLine(string.Format("Версия ПО: {0}", registratorInfo.Version));
                    file.WriteLine(string.Format("Имя прибора: {0}", registratorInfo.DeviceName));
                    file.WriteLine(string.Format("Версия: {0}", version));

                    // The flush must come before Length is read; without it the buffered text
                    // would not yet be in fileStream and the entry would come out short.
                    file.Flush();

                    var len = fileStream.Length;
                    // The buffer is at least 4096 bytes and larger only when the text is longer.
                    var buf = new byte[len < 4096 ? 4096 : len];
                    fileStream.Seek(0, SeekOrigin.Begin);
                    var entry = new ZipEntry(entryName)
                    {
                        DateTime = DateTime.Now,
                        Size = fileStream.Length
                    };
                    zip.PutNextEntry(entry);
                    StreamUtils.Copy(fileStream, zip, buf);

                    zip.CloseEntry();
                }
            }
        }

        internal protected string AddInfoToFile(string zipPath)
        {
            if (registratorInfo == null)
                return null;

            // Always named info.txt in zipPath's folder, and overwritten if it exists because
            // append is false.
            var infFileName = Path.Combine(Path.GetDirectoryName(zipPath), "info.txt");
            using (StreamWriter file = new StreamWriter(
                infFileName, false, Encoding.UTF8))
            {
                var dateStr = new DateTime(registratorInfo.DateTime).ToDateString();
                file.WriteLine(string.Format("Дата: {0}", dateStr));
                file.WriteLine(string.Format("Серийный номер: {0}", registratorInfo.SerialNumber));
                file.WriteLine(string.Format("МАС: {0}", registratorInfo.Mac));
                file.WriteLine(string.Format("Версия ПО: {0}", registratorInfo.Version));
                file.WriteLine(string.Format("Имя прибора: {0}", registratorInfo.DeviceName));
                file.WriteLine(string.Format("Версия: {0}", version));

                file.Flush();

            }
            return infFileName;
        }

        /// <summary>
        /// Example: a 500-byte stream gets a 2048-byte buffer and a 10000-byte stream gets 10000
        /// bytes; the stream must report its Length.
        /// </summary>
        internal protected byte[] GetBuffer(Stream stream)
        {
            return new byte[stream.Length < 2048 ? 2048 : stream.Length];
        }
    }
}
