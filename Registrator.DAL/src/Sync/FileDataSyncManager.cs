/*
 * Copies daily journal files (xlsx, csv, zip) from a flat source folder into a destination tree of
 * month folders, lists which days exist there, checks the size of copied files and deletes days by
 * period. Sync chooses the file types, gets day names from the base class listings and hands them
 * to InnerExport. InnerExport creates each month folder and calls CopyIfNeed once per extension,
 * summing the bytes copied. File length, copy, age and delete checks go through protected virtual
 * methods, so a subclass can override them. The fields fileType and isOldCopyFiles, and the
 * properties IsRunning and FileCopyDuration, are state shared across calls.
 */
using Jalmenex.Base;
using Jalmenex.Base.Extensions;
using Registrator.DAL.Sync;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Registrator.DAL.Sync
{
    /// <summary>
    /// Синхронизирование журнала по папкам
    /// YYYY-MM - месяц
    ///     &lt;дата&gt;.xlsx - файл 
    ///     &lt;дата&gt;.csv - файл 
    ///     &lt;дата&gt;.zip - файл 
    /// </summary>
    public class FileDataSyncManager : BaseDataSyncManager, IFileDataSyncManager
    {

        /// <summary>
        /// Four-digit year, a dash and a two-digit month, so month folder names are exactly 7
        /// characters; ListDir filters on that length before parsing.
        /// </summary>
        public const string DirDateFormat = "yyyy-MM";

        /// <summary>
        /// Задача запущена
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Seconds spent in the last Sync call that got past validation, set in its finally block;
        /// it stays 0 when a path check fails.
        /// </summary>
        public double FileCopyDuration { get; private set; }

        /// <summary>
        /// Default type for Sync(from, to). Every full Sync call overwrites it, so after one call
        /// with another type the two-argument overload reuses that type.
        /// </summary>
        private FileType fileType;


        /// <summary>
        /// When true, every source file is copied over its target; when false, CopyIfNeed skips
        /// files whose target exists and is newer than the source.
        /// </summary>
        private bool isOldCopyFiles;

        public FileDataSyncManager(FileType fileType = FileType.excel_zip, bool isOldCopyFiles = true)
        {
            this.fileType = fileType;
            this.isOldCopyFiles = isOldCopyFiles;
        }

        public DALResult Sync(ISdDataSyncConf conf, string to)
        {
            // A null conf yields a null path, which the full overload rejects with
            // SyncInPathError.
            return Sync(conf?.Path, to, SyncPath.GetFileType(conf));
        }

        /// <summary>
        /// Синхронизация всех файлов из одной папки в другую
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public DALResult Sync(string from, string to)
        {
            return Sync(from, to, fileType);
        }


        /// <summary>
        /// Синхронизация всех файлов из одной папки в другую
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="fileType">Только указанные файлы</param>
        /// <param name="beginDate">Дата начала периода для копирования (если не указывать - то полный перекопирование всех за все периоды)</param>
        /// <param name="endDate">Дата конца периода для копирования (если не указывать - то копирование за сегодняшний день)</param>
        /// <returns></returns>
        public DALResult Sync(string from, string to, FileType fileType, long beginDate = 0, long endDate = 0)
        {
            // Reset first so a failed validation reports 0 rather than the duration of the
            // previous run.
            FileCopyDuration = 0;
            if (string.IsNullOrWhiteSpace(from))
            {
                return new DALResult(DALError.SyncInPathError, "Не корректный путь");
            }
            if (string.IsNullOrWhiteSpace(to))
            {
                return new DALResult(DALError.SyncOutPathError, "Не корректный путь");
            }
            // Only the source must exist; InnerExport creates the destination.
            if (!Directory.Exists(from))
            {
                return new DALResult(DALError.SyncInPathExistError, "Не существует директория");
            }

            var begin = DateTime.Now;

            this.fileType = fileType;
            try
            {
                IsRunning = true;

                // For all and excel_zip, zip days are copied first and xlsx days second, and the
                // result carries the byte total of both: 3000 zip bytes plus 5000 xlsx bytes gives
                // 8000. An error in the zip pass returns before xlsx is touched.
                if (fileType == FileType.all || fileType == FileType.excel_zip)
                {
                    var result = new DALResult(0);

                    var list = this.ListFilesByType(from, FileType.zip_csv, beginDate, endDate);
                    if (list.Any())
                    {
                        // Select is deferred, so DateTime.Parse runs while InnerExport enumerates,
                        // inside the try; an unparsable name comes back as SyncOutError through
                        // the catch.
                        var listDays = list.Select(it => DateTime.Parse(it));
                        result = InnerExport(from, listDays, to, FileType.zip_csv);
                        if (result.IsError)
                        {
                            return result;
                        }
                    }

                    list = this.ListFilesByType(from, FileType.excel, beginDate, endDate);
                    if (!list.Any())
                    {
                        // With no xlsx days, the zip result, or 0, is returned unchanged.
                        return result;
                    }
                    var listDays2 = list.Select(it => DateTime.Parse(it));
                    var result2 = InnerExport(from, listDays2, to, FileType.excel);
                    if (result2.IsError)
                    {
                        return result2;
                    }
                    // When no xlsx bytes were copied, the zip pass result is returned on its own.
                    if (result2.Data == 0)
                    {
                        return result;
                    }
                    return new DALResult(result2.Data + result.Data); // размер файлов
                    
                }

                // Same two-pass scheme, with xlsx first and csv second.
                if (fileType == FileType.excel_csv)
                {
                    var result = new DALResult(0);
                    var list = this.ListFilesByType(from, FileType.excel, beginDate, endDate);
                    if (list.Any())
                    {
                        var listDays = list.Select(it => DateTime.Parse(it));

                        result = InnerExport(from, listDays, to, FileType.excel);
                        if (result.IsError)
                        {
                            return result;
                        }
                    }

                     list = this.ListFilesByType(from, FileType.csv, beginDate, endDate);
                    if (!list.Any())
                    {
                        return result;
                    }
                    var listDays2 = list.Select(it => DateTime.Parse(it));
                    var result2 = InnerExport(from, listDays2, to, FileType.csv);
                    if (result2.IsError)
                    {
                        return result2;
                    }
                    if (result2.Data == 0)
                    {
                        return result;
                    }
                    return new DALResult(result2.Data + result.Data); // размер файлов
                }

                // Any other type is copied in a single pass, listed with ListFiles rather than
                // ListFilesByType.
                var filesList = this.ListFiles(from, fileType, beginDate, endDate);
                if (!filesList.Any())
                {
                    return new DALResult(0);
                }
                var listDays3 = filesList.Select(it => DateTime.Parse(it));
                var result3 = InnerExport(from, listDays3, to, fileType);

                return result3;
            }
            catch (Exception ex)
            {
                // Exceptions from parsing, FileInfo or copying end up here, and the message
                // carries the stack trace.
                return new DALResult(DALError.SyncOutError, $"{ex.Message}; Stack: {ex.StackTrace}");
            }
            finally
            {
                // Runs on every return inside the try, errors included, so IsRunning does not stay
                // true after a call.
                FileCopyDuration = (DateTime.Now - begin).TotalSeconds;
                IsRunning = false;
            }
        }

        public DALResult Sync(ISdDataSyncConf conf, string to, DateTime beginDate, DateTime endDate)
        {
            // Only the begin is cut to midnight: a begin at 15:30 becomes 00:00 of that day, while
            // an end at 15:30 keeps its time.
            return Sync(conf?.Path, to, SyncPath.GetFileType(conf), beginDate.Date.Ticks, endDate.Ticks);
        }

        public Result<IEnumerable<IDayInfo>, DALError> Get(string rootDir)
        {
            if (string.IsNullOrWhiteSpace(rootDir))
            {
                return new Result<IEnumerable<IDayInfo>, DALError>(DALError.SyncOutPathError, "Не корректный путь");
            }
            if (!Directory.Exists(rootDir))
            {
                return new Result<IEnumerable<IDayInfo>, DALError>(DALError.SyncOutPathExistError, "Не существует директория");
            }
            var list = new List<IDayInfo>();
            // The scan runs under the base class lock, so it does not overlap other code holding
            // fileLock.
            lock (fileLock)
            {
                var dirList = this.ListDir(rootDir);

                if (dirList == null || !dirList.Any())
                {
                    return new Result<IEnumerable<IDayInfo>, DALError>(list);
                }

                foreach (var dirName in dirList)
                {
                    var dirPath = Path.Combine(rootDir, dirName);

                    var fileList = this.PlatformListFiles(dirPath);
                    if (fileList == null || !fileList.Any())
                    {
                        continue;
                    }
                    // Extensions are dropped and duplicates merged, so a day stored as both xlsx
                    // and zip yields one entry; only 10-character names are kept, in sorted order.
                    fileList = fileList.Select(it => Path.GetFileNameWithoutExtension(it)).Where(it => it.Length == 10).Distinct().OrderBy(it => it);
                    foreach (var fileName in fileList)
                    {
                        // Names that do not match DateFormat are skipped silently.
                        if (!DateTime.TryParseExact(fileName, DateFormat, null, DateTimeStyles.None, out DateTime date))
                        {
                            continue;
                        }
                        // Flags start empty and each variant that exists is OR-ed in; a day where
                        // none of the three exists is still added with none.
                        var type = FileType.none;

                        var path = Path.Combine(dirPath, fileName);
                        var name = SyncPath.GetName(path, FileType.excel);

                        if (PlatformFileExist(name))
                        {
                            type |= FileType.excel;
                        }
                        name = SyncPath.GetName(path, FileType.csv);

                        if (PlatformFileExist(name))
                        {
                            type |= FileType.csv;
                        }
                        name = SyncPath.GetName(path, FileType.zip_csv);

                        if (PlatformFileExist(name))
                        {
                            type |= FileType.zip_csv;
                        }

                        list.Add(new DayInfo(date, dirPath, type));
                    }
                }
                return new Result<IEnumerable<IDayInfo>, DALError>(list);
            }
        }

        /// <summary>
        /// Counts how many of the requested variants for one day exist in its month folder with at
        /// least minSize bytes, giving 0 to 3.
        /// </summary>
        public DALResult CheckFiles(string outPath, DateTime date, FileType fileType, long minSize)
        {
            try
            {
                int res = 0;
                var dirPath = date.ToString(DirDateFormat);

                var filePath = SyncPath.GetFullName(Path.Combine(outPath, dirPath), date);

                if ((fileType & FileType.excel) == FileType.excel)
                {
                    // PlatformFileLength returns -1 for a missing file, so a missing file never
                    // counts when minSize is 0 or more.
                    if (PlatformFileLength(SyncPath.GetName(filePath, "xlsx")) >= minSize)
                    {
                        res++;
                    }
                }
                // Uses the same type test as InnerExport uses for zip, so the check matches what
                // Sync copies.
                if (fileType == FileType.all || (fileType == FileType.excel_zip && ((fileType & FileType.zip_csv) == FileType.zip_csv) || fileType == FileType.zip_csv))
                {
                    if (PlatformFileLength(SyncPath.GetName(filePath, "zip")) >= minSize)
                    {
                        res++;
                    }
                }
                if ((fileType == FileType.excel_csv && ((fileType & FileType.csv) == FileType.csv)) || fileType == FileType.csv)
                {
                    if (PlatformFileLength(SyncPath.GetName(filePath, "csv")) >= minSize)
                    {
                        res++;
                    }

                }
                return new DALResult(res);
            }
            catch (Exception ex)
            {
                return new DALResult(DALError.SyncOutCheckError, ex.Message);
            }
        }

        /// <summary>
        /// Walks day by day from midnight of beginDateTime while the day start is not after
        /// endDateTime, deleting xlsx, zip and csv for each day; the result is the number of files
        /// deleted. With a begin at 10:00 and an end at 09:00 the next day, both midnights qualify,
        /// giving two days and up to six deletions.
        /// </summary>
        public DALResult RemoveFilesByPeriod(string path, DateTime beginDateTime, DateTime endDateTime)
        {
            var days = 0;
            for (var date = beginDateTime.Date; date.Ticks <= endDateTime.Ticks; date = date.AddDays(1))
            {
                var dirPath = Path.Combine(path, date.ToString(DirDateFormat), $"{date.ToFileDateString(true)}");

                // A file that cannot be deleted throws out of the method, and files deleted before
                // it stay deleted.
                days += PlatformDeleteFile(SyncPath.GetName(dirPath, FileType.excel));
                days += PlatformDeleteFile(SyncPath.GetName(dirPath, FileType.zip_csv));
                days += PlatformDeleteFile(SyncPath.GetName(dirPath, FileType.csv));
            }
            return new DALResult(days);
        }


        #region Private

        /// <summary>
        /// Copies each listed day into to/yyyy-MM, creating the root and month folders as needed,
        /// and returns the sum of copied source lengths.
        /// </summary>
        private DALResult InnerExport(string from, IEnumerable<DateTime> dateList, string to, FileType fileType)
        {
            if (!CreateDirIfNeed(to))
            {
                return new DALResult(DALError.DirCreateError, "Ошибка создания директории");
            }

            var allFileSize = 0;
            foreach (var date in dateList)
            {
                var currentDir = date.ToString(DirDateFormat);

                var filePath = Path.Combine(to, currentDir);

                if (!CreateDirIfNeed(filePath))
                {
                    return new DALResult(DALError.DirCreateError, "Ошибка создания директории");
                }
                // Target base name without extension; CopyIfNeed adds the extension.
                var file = SyncPath.GetFullName(filePath, date);

                // A flag test, so any type that contains the excel bit copies xlsx.
                if ((fileType & FileType.excel) == FileType.excel)
                {
                    allFileSize += CopyIfNeed(from, date, file, "xlsx");
                }
                if (fileType == FileType.all || (fileType == FileType.excel_zip && ((fileType & FileType.zip_csv) == FileType.zip_csv) || fileType == FileType.zip_csv))
                {
                    allFileSize += CopyIfNeed(from, date, file, "zip");
                }
                if (fileType == FileType.excel_csv && ((fileType & FileType.csv) == FileType.csv) || fileType == FileType.csv)
                {
                    allFileSize += CopyIfNeed(from, date, file, "csv");
                }
            }
            return new DALResult(allFileSize);
        }

        /// <summary>
        /// Looks up the source directly under from and writes the target into the month folder;
        /// returns the bytes copied, or 0 when the file is skipped.
        /// </summary>
        private int CopyIfNeed(string from, DateTime date, string to, string fileExt)
        {
            var fileFrom = SyncPath.GetFullName(from, date, fileExt);

            // FileInfo.Length throws FileNotFoundException when the source is absent, and that
            // aborts the whole Sync through its catch.
            var infoFrom = new FileInfo(fileFrom);

            // Files under 756 bytes are not copied and add 0 to the total.
            if (infoFrom.Length < 756)
            {
                return 0;
            }

            var fileTo = SyncPath.GetName(to, fileExt);

            // With isOldCopyFiles false, an existing target that is newer than the source is left
            // in place.
            if (!isOldCopyFiles && PlatformFileExist(fileTo) && IsPlatformOldFile(fileFrom, fileTo))
            {
                return 0;
            }
            PlatformFileCopy(fileFrom, fileTo);

            return (int)infoFrom.Length;
        }

        /// <summary>
        /// Returns -1 for a missing file so callers can still compare the result against a size.
        /// </summary>
        protected virtual long PlatformFileLength(string path)
        {
            var fileTo = new FileInfo(path);
            if (!fileTo.Exists)
            {
                return -1;
            }
            return fileTo.Length;
        }

        protected virtual void PlatformFileCopy(string from, string to)
        {
            // Makes up to five attempts on IOException with 250 ms between them, about one second
            // of waiting in all, then wraps the last error in FileDataSyncException; other
            // exceptions pass through at once.
            int attempt = 0;
            bool success = false;
            while (!success)
            {
                attempt++;
                try
                {
                    File.Copy(from, to, true);
                    success = true;
                }
                catch (IOException ex)
                {
                    if (attempt >= 5)
                    {
                        throw new FileDataSyncException(ex.Message, ex);
                    }
                    Thread.Sleep(250);
                }
            }
        }


        protected virtual bool IsPlatformOldFile(string from, string to)
        {
            var infoFrom = new FileInfo(from);
            var infoTo = new FileInfo(to);

            // True when the source was last written before the target. Equal times give false, so
            // the file is copied again.
            return infoFrom.LastWriteTime.Ticks < infoTo.LastWriteTime.Ticks;
        }

        private bool CreateDirIfNeed(string dirPath)
        {
            // DirectoryInfo.Create also creates missing parent folders; failures surface as
            // exceptions.
            var to = new DirectoryInfo(dirPath);
            if (!to.Exists)
            {
                to.Create();
            }
            return true;
        }
 
        /// <summary>
        /// Returns null, not an empty list, for a missing folder; ListDir passes that null on to
        /// Get.
        /// </summary>
        private IEnumerable<string> PlatformListDir(string dirPath)
        {
            var rootDir = new DirectoryInfo(dirPath);
            if (!rootDir.Exists)
            {
                return null;
            }
            return rootDir.GetDirectories().Select(it => it.Name);
        }

        private IEnumerable<string> ListDir(string dirPath)
        {
            var list = this.PlatformListDir(dirPath);
            if (list == null)
            {
                return null;
            }

            // A cheap length check and a sort come before the exact parse against DirDateFormat,
            // so months come out in order.
            list = list.Where(it => it.Length == 7).OrderBy(it => it);

            var execList = new List<string>();
            foreach (var item in list)
            {
                if (DateTime.TryParseExact(item, DirDateFormat, null, DateTimeStyles.None, out _))
                {
                    execList.Add(item);
                }
            }
            return execList;
        }


        /// <summary>
        /// Returns 1 when a file was deleted and 0 when there was none, so summing the results
        /// counts deletions.
        /// </summary>
        protected virtual int PlatformDeleteFile(string fileName)
        {
            var file = new FileInfo(fileName);
            if (file.Exists)
            {
                file.Delete();
                return 1;
            }
            return 0;
        }
        #endregion
    }

}
