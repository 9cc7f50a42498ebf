/*
 * Copies the last three days of registrator data files from a source directory into a month folder
 * under a destination path. Each Sync overload ends in the five-argument Sync. That method checks
 * the paths and sets IsRunning. For ALL or BOTH it calls CopyFile for the PNG and DAT extensions
 * for today, yesterday and the day before. CopyFile skips files that are missing, too small or not
 * newer than the copy, and passes the rest to CopyFileUsingStream, whose byte counts are summed
 * into the result.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Java.IO;
using Newtonsoft.Json;
using Jalmenex.Base;
using Jalmenex.Base.Extensions;
using Registrator.DAL;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Sync;
using UsbFlash.Android.Data;
using File = Java.IO.File;

namespace Registrator.Export.Manager {
    /// <summary>
    /// Менеджер синхронизации файла с SD-карты на флеш-накопитель
    /// </summary>
    public class FileSyncManager : IFileSyncManager, IFileDataSyncManager {

        /// <summary>
        /// Starts as the constructor argument; the five-argument Sync overwrites it, so later
        /// Sync(from, to) calls reuse whichever type was used last.
        /// </summary>
        private FileType fileType;

        /// <summary>
        /// Время копирования в секундач
        /// </summary>
        public double FileCopyDuration { get; private set; }

        public FileSyncManager(FileType fileType = FileType.BOTH) {
            this.fileType = fileType;
        }

        /// <summary>
        /// Вызовается во время синхронизации данных
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Синхронизация по конфигурационному id регистратора
        /// </summary>
        /// <returns>Возвращает список синхронизированных файлов</returns>
        public DALResult Sync(ISdDataSyncConf conf, string to) {
            // A null conf gives a null source path, which the main overload rejects with
            // FILE_PATH_NOT_CORRECT.
            return Sync(conf?.Path, to, SyncPath.GetFileType(conf));
        }

        public DALResult Sync(string from, string to) {
            return Sync(from, to, fileType);
        }

        public DALResult Sync(string from, string to, FileType fileType, long beginDate = 0, long endDate = 0) {
            FileCopyDuration = 0;
            // These checks run before IsRunning is set, so a rejected call leaves IsRunning false
            // and FileCopyDuration at 0.
            if (string.IsNullOrWhiteSpace(from)) {
                return new DALResult(DALError.FILE_PATH_NOT_CORRECT, "Не корректный путь");
            }

            if (string.IsNullOrWhiteSpace(to)) {
                return new DALResult(DALError.FILE_PATH_NULL_OR_WHITESPACE, "Не корректный путь");
            }

            if (!Directory.Exists(from)) {
                return new DALResult(DALError.FILE_DIRECTORY_NOT_EXISTS, "Не существует директория");
            }

            DateTime beginDateTime = DateTime.Now;
            IsRunning = true;

            this.fileType = fileType;
            try {
                int _result = 0;
                string _from = from;
                // Any other file type copies nothing and the result is 0.
                if (fileType == FileType.ALL || fileType == FileType.BOTH) {
                    _result += CopyFile(_from, DateTime.Today, to, SyncPath.GetExt(FileType.PNG));
                    _result += CopyFile(_from, DateTime.Today, to, SyncPath.GetExt(FileType.DAT));

                    // Dates step back one day at a time: on 10 March the three pairs cover 10, 9
                    // and 8 March.
                    _result += CopyFile(_from, DateTime.Today.AddDays(-1), to, SyncPath.GetExt(FileType.PNG));
                    _result += CopyFile(_from, DateTime.Today.AddDays(-1), to, SyncPath.GetExt(FileType.DAT));

                    _result += CopyFile(_from, DateTime.Today.AddDays(-2), to, SyncPath.GetExt(FileType.PNG));
                    _result += CopyFile(_from, DateTime.Today.AddDays(-2), to, SyncPath.GetExt(FileType.DAT));
                }
                // The result is the total number of bytes copied, so 0 means no new or newer file
                // was found.
                return new DALResult(_result);
            }
            catch (Exception e) {
                // An exception from any single copy ends the whole pass, and the bytes already
                // copied are not reported.
                return new DALResult(DALError.FILE_COPY_EXCEPTION, e.Message);
            }
            finally {
                // Runs on success, on a caught exception and on an early return inside try alike.
                FileCopyDuration = (DateTime.Now - beginDateTime).TotalSeconds;
                IsRunning = false;
            }
        }

        public DALResult Sync(ISdDataSyncConf conf, string to, DateTime beginDate, DateTime endDate) {
            return Sync(conf?.Path, to, SyncPath.GetFileType(conf), beginDate.Date.Ticks, endDate.Ticks);
        }

        public Result<System.Collections.Generic.IEnumerable<IDayInfo>, DALError> Get(string path) {
            throw new NotImplementedException();
        }

        public DALResult CheckFiles(string outPath, DateTime date, FileType fileType, long minSize) {
            throw new NotImplementedException("Not inplementation CheckFiles(string outPath, DateTime date, FileType fileType, long minSize)");
        }

        public DALResult RemoveFilesByPeriod(string path, DateTime beginDateTime, DateTime endDateTime) {
            throw new NotImplementedException("Not inplementation RemoveFilesByPeriod(string path, DateTime beginDateTime, DateTime endDateTime)");
        }

        /// <summary>
        /// Runs the conf-based Sync on the thread pool, so the caller's thread is not blocked by
        /// file I/O.
        /// </summary>
        public async Task<DALResult> Async(ISdDataSyncConf conf, string to) {
            return await Task.Run(() => {
                return Sync(conf, to);
            });
        }

        private int CopyFile(string fromPath, DateTime dateTime, string toPath, string ext) {
            int _copIsize = 0;
            // The file name is the date string from ToFileDateString plus the extension, so one
            // date and extension map to exactly one file.
            string _fileName = dateTime.ToFileDateString(true) + "." + ext;
            File _from = new File(Path.Combine(fromPath, _fileName));

            // Sources shorter than 756 bytes (48 + 708) are left where they are.
            if (_from.Exists() && _from.Length() >= 48 + 708) {
                // The folder month comes from today, not from dateTime, so on 1 March a file dated
                // 28 February is written into the March folder.
                string _month = DateTime.Today.ToString("yyyy-MM");
                Directory.CreateDirectory(toPath + "/wp_registrator_data/" + _month);
                File _to = new File(toPath + "/wp_registrator_data/" + _month + "/" + _fileName);
                // Дата последнего изменения файла
                if (_from.LastModified() > _to.LastModified()) {
                    // Java's lastModified returns 0 for a missing file, so an absent destination
                    // is always copied and an existing one is replaced only when the source is
                    // newer.
                    _copIsize = CopyFileUsingStream(_from, _to);
                }
                _to.Dispose();
            }
            _from.Dispose();

            return _copIsize;
        }

        private int CopyFileUsingStream(File source, File dest) {
            Java.IO.InputStream @is = null;
            Java.IO.OutputStream os = null;
            int read = 0;
            try {
                @is = new FileInputStream(source);
                os = new FileOutputStream(dest);
                // A single buffer of about 1 MB is reused for every chunk of the file.
                byte[] buffer = new byte[1024000];
                int length;
                // Java's read returns -1 at end of stream, which ends the loop.
                while ((length = @is.Read(buffer)) > 0) {
                    os.Write(buffer, 0, length);
                    read += length;
                }
                return read;
            }
            finally {
                // Both streams are closed even when the copy throws, and the exception then
                // reaches the catch in Sync.
                @is?.Close();
                os?.Close();
            }
        }
    }
}
