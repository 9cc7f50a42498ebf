/*
 * Links a database-side sync manager with a file-side sync manager. Together they export
 * registrator data to a removable drive and read exported day files back. Each sync path first
 * asks the database manager whether there is new data or a run is already going, then hands the
 * output folder to the file manager and keeps the copied size in LastSyncFilesSize. Timer-driven
 * runs come back through the listener callbacks, which set and clear IsAsyncRunning around the
 * file copy. Async, FullAsync and WaitSync poll that flag and IsRunning every 250 ms until both
 * are false. The import methods pick a file by folder, date and type and read it with the Excel or
 * zip importer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Jalmenex.Base;

using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Importer;
using Registrator.DAL.Exporter;

namespace Registrator.DAL.Sync
{
    /// <summary>
    /// Implements ISdDataSyncListener itself, so an SdDataSyncManager built with this instance
    /// reports timer starts and results here first; this class then forwards them to the outer
    /// listener.
    /// </summary>
    public abstract class BaseUsbDeviceDataSyncManager : IBaseUsbDeviceDataSyncManager, ISdDataSyncListener
    {
        /// <summary>
        /// Outer listener; it may be null, and every call to it goes through the null-conditional
        /// operator.
        /// </summary>
        protected readonly ISdDataSyncListener listener;

        /// <summary>
        /// Not readonly. The duration members, CurrentResult and ChangeConf use an as-cast to
        /// SdDataSyncManager, so they need that concrete class here.
        /// </summary>
        protected ISdDataSyncManager sdDataSyncManager;
        protected readonly IFileDataSyncManager fileDataSyncManager;

        /// <summary>
        /// These three read through as-casts to the concrete manager classes, so they only give
        /// values when the held managers are SdDataSyncManager and FileDataSyncManager.
        /// </summary>
        public double DbDataDuration => (sdDataSyncManager as SdDataSyncManager).DbDataDuration;
        public double ExportDataDuration => (sdDataSyncManager as SdDataSyncManager).ExportDataDuration;
        public double FileCopyDuration => (fileDataSyncManager as FileDataSyncManager).FileCopyDuration;

        /// <summary>
        /// Error state of the database run; Async and FullAsync return it after waiting out a run
        /// that was already going.
        /// </summary>
        DALResult CurrentResult => (sdDataSyncManager as SdDataSyncManager).CurrentResult;

        /// <summary>
        /// Subfolder name under Path used by timer runs; after construction only SetPath changes
        /// it, and only while nothing is running.
        /// </summary>
        protected string DirName { get; private set; }

        /// <summary>
        /// Passes this instance as listener to the new SdDataSyncManager, so its timer callbacks
        /// land in OnStartByTimer and OnResultByTimer below. The file manager takes its file type
        /// from the conf argument.
        /// </summary>
        public BaseUsbDeviceDataSyncManager(ISdDataSyncListener listener,
            IRegistratorInfo registratorInfo, IChannelDbManager channelDbManager,
             IDataDbManager dataDbManager, IDataConfDbManager dataConfDbManager, IEventDataDbManager eventDataDbManager,
             string dirName, ISdDataSyncConf conf = null)
        {
            this.listener = listener;
            sdDataSyncManager = new SdDataSyncManager(this,
                registratorInfo, channelDbManager,
                 dataDbManager, dataConfDbManager, eventDataDbManager, conf);
            fileDataSyncManager = new FileDataSyncManager(SyncPath.GetFileType(conf), true);

            // Only this constructor replaces a null or blank dirName with the default folder name;
            // the other two store dirName as given.
            DirName = dirName;
            if (string.IsNullOrWhiteSpace(DirName))
                DirName = "wp_registrator_data";
        }

        public BaseUsbDeviceDataSyncManager(ISdDataSyncListener listener,
            IRegistratorInfo registratorInfo, IChannelDbManager channelDbManager,
             IDataDbManager dataDbManager, IDataConfDbManager dataConfDbManager, IEventDataDbManager eventDataDbManager,
             IFileDataSyncManager fileDataSyncManager, string dirName, ISdDataSyncConf conf = null)
        {
            this.listener = listener;
            sdDataSyncManager = new SdDataSyncManager(this,
                registratorInfo, channelDbManager,
                 dataDbManager, dataConfDbManager, eventDataDbManager, conf);
            // Conf reads the sd manager assigned just above, so this line must stay after that
            // assignment.
            this.fileDataSyncManager = fileDataSyncManager ?? new FileDataSyncManager(SyncPath.GetFileType(Conf), true);
            DirName = dirName;
        }

        /// <summary>
        /// The ready-made sd manager is not handed this instance, so timer callbacks reach this
        /// class only if that manager was built with it as listener.
        /// </summary>
        public BaseUsbDeviceDataSyncManager(ISdDataSyncListener listener, ISdDataSyncManager sdDataSyncManager,
            IFileDataSyncManager fileDataSyncManager, string dirName, ISdDataSyncConf conf = null)
        {
            this.listener = listener;
            this.sdDataSyncManager = sdDataSyncManager;
            // Conf here comes from the injected sdDataSyncManager on the line above; this
            // constructor does not read the conf parameter.
            this.fileDataSyncManager = fileDataSyncManager ?? new FileDataSyncManager(SyncPath.GetFileType(Conf), true);

            DirName = dirName;
        }

        ~BaseUsbDeviceDataSyncManager() { }

        #region IBaseUsbDeviceDataSyncManager

        /// <summary>
        /// Drive root used by StartSync and OnResultByTimer. The getter-only auto-property is null
        /// in this class unless a derived class overrides it.
        /// </summary>
        public virtual string Path { get; }

        public ISdDataSyncConf Conf => sdDataSyncManager.Conf;
        /// <summary>
        /// True while either manager is working. IsAsyncRunning is kept separately and covers the
        /// timer-driven file copy, so every wait checks both.
        /// </summary>
        public bool IsRunning => sdDataSyncManager.IsRunning || fileDataSyncManager.IsRunning;
        public bool IsDataSyncRunning => sdDataSyncManager.IsRunning;
        public bool IsAsyncRunning { get; protected set; }
        /// <summary>
        /// Set from Data of the last file sync that records it, error results included.
        /// </summary>
        public int LastSyncFilesSize { get; private set; }

        public async Task<DALResult> Async(string path, int delay = 0, long ticks = 0)
        {
            return await Async(Conf, path, delay, ticks);
        }
        /// <summary>
        /// Runs Sync on the thread pool after an optional delay in ms. If Sync reports
        /// SyncIsRunning, it polls every 250 ms until no run is active. It then returns the
        /// database run's error if there is one; otherwise it copies files straight into path, with
        /// no subfolder because dirName is null.
        /// </summary>
        public async Task<DALResult> Async(ISdDataSyncConf conf, string path, int delay = 0, long ticks = 0)
        {
            if (string.IsNullOrEmpty(path))
                return new DALResult(DALError.SyncOutPathError, "Не корректный путь");

            // A delay of zero or less skips the wait.
            if (delay > 0)
                await Task.Delay(delay);

            return await Task.Run(
                async () =>
                {
                    var result = Sync(conf, path, ticks);
                    if (result.ErrorCode == DALError.SyncIsRunning)
                    {
                        do
                        {
                            await Task.Delay(250);
                        } while (IsAsyncRunning || IsRunning);

                        // Read after the wait, so it holds the outcome of the run that was already
                        // going, not one started by this call.
                        if (CurrentResult != null && CurrentResult.IsError)
                            return CurrentResult;

                        result = FileSync(conf, path, null);
                    }
                    return result;
                }
            );
        }

        public DALResult Sync(string path, long ticks = 0)
        {
            return Sync(Conf, path, ticks);
        }
        /// <summary>
        /// Picks the work from the database check. An error comes back converted. If sync is
        /// inactive, only files are copied. If the check's Data is true, a full database and file
        /// sync runs. Otherwise files are copied first, with a fallback to full sync when nothing
        /// was written.
        /// </summary>
        public DALResult Sync(ISdDataSyncConf conf, string path, long ticks = 0)
        {
            var activeResult = sdDataSyncManager.IsSync(conf, ticks);
            if (activeResult.IsError)
                return DALResult.ConvertErrorResult(activeResult);

            // When sync is inactive, only the file manager runs, and LastSyncFilesSize is left
            // unchanged.
            if (!IsSyncActive)
                return fileDataSyncManager.Sync(conf, path);

            else if (activeResult.Data)
                return FullSync(conf, path, ticks);

            else
            {
                var result = fileDataSyncManager.Sync(conf, path);
                if (result.IsError)
                    return result;

                // Zero means the file sync copied nothing, so FullSync exports from the database
                // and then copies again.
                if (result.Data == 0)
                    return FullSync(conf, path, ticks);

                LastSyncFilesSize = result.Data;

                return result;
            }
        }
        public DALResult FullSync(string path, long ticks = 0)
        {
            return FullSync(Conf, path, ticks);
        }
        public DALResult FullSync(ISdDataSyncConf conf, string path, long ticks = 0)
        {
            return FullSync(conf, path, ticks, false);
        }
        /// <summary>
        /// Exports the period from the database, then rewrites its files. Deletion covers
        /// beginDateTime up to today, not up to endDateTime, and the new write covers beginDateTime
        /// to endDateTime.
        /// </summary>
        public DALResult FullSync(ISdDataSyncConf conf, string path, DateTime beginDateTime, DateTime endDateTime)
        {
            var resultSync = sdDataSyncManager.SyncByPeriod(conf, beginDateTime, endDateTime);
            if (resultSync.IsError)
                return resultSync;

            if (resultSync.Data == 0)
                fileDataSyncManager.RemoveFilesByPeriod(path, beginDateTime, DateTime.Today);

            // Deletion runs before Sync so that the period's files are written fresh.
            fileDataSyncManager.RemoveFilesByPeriod(path, beginDateTime, DateTime.Today);
            var result = fileDataSyncManager.Sync(conf, path, beginDateTime, endDateTime);

            // Recorded even when the file sync returned an error.
            LastSyncFilesSize = result.Data;

            return result;
        }
        public async Task<DALResult> FullAsync(string path, int delay = 0, long ticks = 0)
        {
            return await FullAsync(Conf, path, delay, ticks);
        }
        public async Task<DALResult> FullAsync(ISdDataSyncConf conf, string path, int delay = 0, long ticks = 0)
        {
            return await FullAsync(conf, path, delay, ticks, false);
        }
        /// <summary>
        /// Exports the supplied data through the database manager, then copies files into path. An
        /// error or zero result stops before any file copy.
        /// </summary>
        public DALResult ForcedSync(ISdDataSyncConf conf, IExportDataEx data, string path, long ticks = 0)
        {
            var resultSync = sdDataSyncManager.ForcedSync(conf, data, ticks);
            if (resultSync.IsError || resultSync.Data == 0)
                return resultSync;

            // A result not flagged as an error can still carry SyncIsRunning, so that code is
            // checked on its own.
            if (resultSync.ErrorCode == DALError.SyncIsRunning)
                return resultSync;

            var result = fileDataSyncManager.Sync(conf, path);

            LastSyncFilesSize = result.Data;

            return result;
        }
        /// <summary>
        /// Clears through the database manager only; the file manager is not involved.
        /// </summary>
        public DALResult RemoveInnerFiles()
        {
            return sdDataSyncManager.Clear();
        }
        public bool IsSyncActive => sdDataSyncManager.IsSyncActive;

        public bool IsTimerRunning => sdDataSyncManager.IsTimerRunning;
        /// <summary>
        /// Starts the database manager, tells the outer listener a run began, awaits Async into
        /// Path combined with DirName, then reports the result. It calls the outer listener
        /// directly, so IsAsyncRunning is not set on this path.
        /// </summary>
        public async Task<DALResult> StartSync()
        {
            sdDataSyncManager.StartSync();
            listener?.OnStartByTimer();
            var result = await Async(Conf, GetFullOutPath(Path, DirName));
            listener?.OnResultByTimer(result);
            return result;
        }
        /// <summary>
        /// An interval of -1 is passed through unchanged to the database manager's StartTimer.
        /// </summary>
        public void StartTimer(int interval = -1)
        {
            sdDataSyncManager.StartTimer(interval);
        }
        /// <summary>
        /// TotalMilliseconds is truncated to int: 90 s becomes 90000, and 1.9 ms becomes 1.
        /// </summary>
        public void StartTimer(TimeSpan timeSpan)
        {
            StartTimer((int)timeSpan.TotalMilliseconds);
        }
        public void SetTimerInterval(int interval)
        {
            sdDataSyncManager.SetTimerInterval(interval);
        }
        public void SetTimerInterval(TimeSpan timeSpan)
        {
            sdDataSyncManager.SetTimerInterval(timeSpan);
        }
        public void StopTimer()
        {
            sdDataSyncManager.StopTimer();
        }
        public void StopSync()
        {
            sdDataSyncManager.StopSync();
        }

        /// <summary>
        /// A null conf returns false without touching the manager; any other conf needs the
        /// concrete SdDataSyncManager.
        /// </summary>
        public bool ChangeConf(ISdDataSyncConf conf)
        {
            if (conf == null)
                return false;

            return (sdDataSyncManager as SdDataSyncManager).ChangeConf(conf);
        }
        /// <summary>
        /// Builds a new conf that copies path, CSV settings, Excel settings and zip password from
        /// the current one, changing only the file type. Returns false when there is no current
        /// conf.
        /// </summary>
        public virtual bool ChangeFileType(FileType fileType)
        {
            var conf = Conf;
            if (conf == null)
                return false;

            return ChangeConf(new SdDataSyncConf(
                conf.Path, fileType,
                conf.CsvExportConf, conf.ExcelExportConf,
                conf.ZipExportConf?.Password));
        }

        /// <summary>
        /// Lists the day files under path through the file manager.
        /// </summary>
        public Result<IEnumerable<IDayInfo>, DALError> Get(string path)
        {
            return fileDataSyncManager.Get(path);
        }

        /// <summary>
        /// With no import conf, guesses the format from dayInfo flags in the order zip CSV, Excel,
        /// CSV. A zip or CSV attempt whose file is missing falls through to the next format, unless
        /// dayInfo's type is exactly that format, in which case the missing-file result is
        /// returned. Example: zip and Excel flags set, zip file absent: the zip attempt gives
        /// FileNoExistError, the type is not exactly zip_csv, so the Excel file is read.
        /// </summary>
        public Result<IImportDataEx, DALError> GetDataFromFile(IProgress<int> progress, IDayInfo dayInfo,
            ImportDataConf importDataConf, CancellationToken token)
        {
            if (importDataConf == null)
            {
                if (dayInfo.IsZipCsv)
                {
                    var result = GetDataFromFile(progress, dayInfo.Path, dayInfo.Date,
                        new ImportDataConf(FileType.zip_csv, null, ImportType.all), token);

                    // Any outcome other than a missing file, whether success or another error,
                    // ends the search.
                    if (result.ErrorCode != DALError.FileNoExistError)
                        return result;

                    if (dayInfo.FileType == FileType.zip_csv)
                        return result;
                }

                // The Excel attempt is returned as is, with no further fallback.
                if (dayInfo.IsExcel)
                {
                    return GetDataFromFile(progress, dayInfo.Path, dayInfo.Date,
                        new ImportDataConf(FileType.excel, null, ImportType.all), token);
                }
                else if (dayInfo.IsCsv)
                {
                    var result = GetDataFromFile(progress, dayInfo.Path, dayInfo.Date,
                        new ImportDataConf(FileType.csv, null, ImportType.all), token);

                    if (result.ErrorCode != DALError.FileNoExistError)
                        return result;

                    if (dayInfo.FileType == FileType.csv)
                        return result;
                }

                // Reached when no flag matched, or when every tried file was missing and dayInfo
                // had a combined type.
                return new Result<IImportDataEx, DALError>(DALError.UnknownFileTypeError, "Ошибка определения типа файла");
            }

            return GetDataFromFile(progress, dayInfo.Path, dayInfo.Date, importDataConf, token);
        }

        /// <summary>
        /// Builds the file name from folder, date and type, then reads the file. FileType.all and
        /// excel_zip prefer the zip CSV file and fall back to the Excel file; if both are missing,
        /// the error names the Excel file.
        /// </summary>
        public Result<IImportDataEx, DALError> GetDataFromFile(IProgress<int> progress, string path, DateTime date,
            ImportDataConf importDataConf, CancellationToken token)
        {
            if (importDataConf == null)
            {
                return new Result<IImportDataEx, DALError>(DALError.UnknownImportConfError, "Не определена конфигурация импорта");
            }
            var fileType = importDataConf.FileType;

            string name;
            if (fileType == FileType.all || fileType == FileType.excel_zip)
            {
                name = SyncPath.GetFullName(path, date, FileType.zip_csv);
                if (!File.Exists(name))
                {
                    name = SyncPath.GetFullName(path, date, FileType.excel);
                    if (!File.Exists(name))
                    {
                        return new Result<IImportDataEx, DALError>(DALError.FileNoExistError,
                            string.Format("Не существует файла с именем {0}", name));
                    }

                    return (new ExcelImporterEx(ParseType.SAX)).Read(name);
                }

                // The import conf's password is used first; otherwise the current sync conf's zip
                // password is used, which may be null.
                return (new ZipImporter(progress, token)).Read(name,
                    importDataConf.Password ?? Conf.ZipExportConf?.Password, importDataConf.Type);
            }

            name = SyncPath.GetFullName(path, date, fileType);
            if (!File.Exists(name))
            {
                return new Result<IImportDataEx, DALError>(DALError.FileNoExistError,
                    string.Format("Не существует файла с именем {0}", name));
            }

            // Only Excel and zip CSV have readers here; any other type whose file exists gets
            // UnknownFileTypeError.
            switch (fileType)
            {
                case FileType.excel:
                    return (new ExcelImporterEx(ParseType.SAX)).Read(name);

                case FileType.zip_csv:
                    return (new ZipImporter(progress, token)).Read(name,
                        importDataConf.Password ?? Conf.ZipExportConf?.Password, importDataConf.Type);
            }

            return new Result<IImportDataEx, DALError>(DALError.UnknownFileTypeError, "Ошибка определения типа файла");
        }

        /// <summary>
        /// Same format guessing as the overload above, passing one channel number down.
        /// </summary>
        public Result<IImportDataEx, DALError> GetDataFromFile(IProgress<int> progress, IDayInfo dayInfo,
            ImportDataConf importDataConf, int channelNumber, CancellationToken token)
        {
            if (importDataConf == null)
            {
                if (dayInfo.IsZipCsv)
                {
                    var result = GetDataFromFile(progress, dayInfo.Path, dayInfo.Date,
                        new ImportDataConf(FileType.zip_csv, null, ImportType.all), channelNumber, token);

                    if (result.ErrorCode != DALError.FileNoExistError)
                        return result;

                    if (dayInfo.FileType == FileType.zip_csv)
                        return result;
                }

                if (dayInfo.IsExcel)
                {
                    return GetDataFromFile(progress, dayInfo.Path, dayInfo.Date,
                        new ImportDataConf(FileType.excel, null, ImportType.all), channelNumber, token);
                }
                else if (dayInfo.IsCsv)
                {
                    var result = GetDataFromFile(progress, dayInfo.Path, dayInfo.Date,
                        new ImportDataConf(FileType.csv, null, ImportType.all), channelNumber, token);

                    if (result.ErrorCode != DALError.FileNoExistError)
                        return result;

                    if (dayInfo.FileType == FileType.csv)
                        return result;
                }

                return new Result<IImportDataEx, DALError>(DALError.UnknownFileTypeError, "Ошибка определения типа файла");
            }

            return GetDataFromFile(progress, dayInfo.Path, dayInfo.Date, importDataConf, channelNumber, token);
        }
        /// <summary>
        /// Single-channel read in which only the zip reader receives channelNumber. In the
        /// all/excel_zip branch, the Excel fallback reads the whole workbook with no channel
        /// filter, while an explicit excel type is refused with UncorrectFileTypeError.
        /// </summary>
        public Result<IImportDataEx, DALError> GetDataFromFile(IProgress<int> progress, string path, DateTime date,
            ImportDataConf importDataConf, int channelNumber, CancellationToken token)
        {
            if (importDataConf == null)
            {
                return new Result<IImportDataEx, DALError>(DALError.UnknownImportConfError, "Не определена конфигурация импорта");
            }
            var fileType = importDataConf.FileType;

            string name;
            if (fileType == FileType.all || fileType == FileType.excel_zip)
            {
                name = SyncPath.GetFullName(path, date, FileType.zip_csv);
                if (!File.Exists(name))
                {
                    name = SyncPath.GetFullName(path, date, FileType.excel);
                    if (!File.Exists(name))
                    {
                        return new Result<IImportDataEx, DALError>(DALError.FileNoExistError,
                            string.Format("Не существует файла с именем {0}", name));
                    }

                    return (new ExcelImporterEx(ParseType.SAX)).Read(name);
                }

                return (new ZipImporter(progress, token)).Read(name,
                    importDataConf.Password ?? Conf.ZipExportConf?.Password, channelNumber);
            }

            name = SyncPath.GetFullName(path, date, fileType);
            if (!File.Exists(name))
            {
                return new Result<IImportDataEx, DALError>(DALError.FileNoExistError,
                    string.Format("Не существует файла с именем {0}", name));
            }

            switch (fileType)
            {
                case FileType.excel:
                    return new Result<IImportDataEx, DALError>(DALError.UncorrectFileTypeError, "Некорректный тип файла");

                case FileType.zip_csv:
                    return (new ZipImporter(progress, token)).Read(name,
                        importDataConf.Password ?? Conf.ZipExportConf?.Password, channelNumber);
            }

            return new Result<IImportDataEx, DALError>(DALError.UnknownFileTypeError, "Ошибка определения типа файла");
        }

        /// <summary>
        /// Same format guessing again, passing an array of channel numbers down.
        /// </summary>
        public Result<IImportDataEx, DALError> GetDataFromFile(IProgress<int> progress, IDayInfo dayInfo,
            ImportDataConf importDataConf, int[] channelNumbers, CancellationToken token)
        {
            if (importDataConf == null)
            {
                if (dayInfo.IsZipCsv)
                {
                    var result = GetDataFromFile(progress, dayInfo.Path, dayInfo.Date,
                        new ImportDataConf(FileType.zip_csv, null, ImportType.all), channelNumbers, token);

                    if (result.ErrorCode != DALError.FileNoExistError)
                        return result;

                    if (dayInfo.FileType == FileType.zip_csv)
                        return result;
                }

                if (dayInfo.IsExcel)
                {
                    return GetDataFromFile(progress, dayInfo.Path, dayInfo.Date,
                        new ImportDataConf(FileType.excel, null, ImportType.all), channelNumbers, token);
                }
                else if (dayInfo.IsCsv)
                {
                    var result = GetDataFromFile(progress, dayInfo.Path, dayInfo.Date,
                        new ImportDataConf(FileType.csv, null, ImportType.all), channelNumbers, token);

                    if (result.ErrorCode != DALError.FileNoExistError)
                        return result;

                    if (dayInfo.FileType == FileType.csv)
                        return result;
                }

                return new Result<IImportDataEx, DALError>(DALError.UnknownFileTypeError, "Ошибка определения типа файла");
            }

            return GetDataFromFile(progress, dayInfo.Path, dayInfo.Date, importDataConf, channelNumbers, token);
        }
        /// <summary>
        /// Like the single-channel overload, with the channel array going to the zip reader; Excel
        /// files follow the same two rules.
        /// </summary>
        public Result<IImportDataEx, DALError> GetDataFromFile(IProgress<int> progress, string path, DateTime date,
            ImportDataConf importDataConf, int[] channelNumbers, CancellationToken token)
        {
            if (importDataConf == null)
            {
                return new Result<IImportDataEx, DALError>(DALError.UnknownImportConfError, "Не определена конфигурация импорта");
            }
            var fileType = importDataConf.FileType;

            string name;
            if (fileType == FileType.all || fileType == FileType.excel_zip)
            {
                name = SyncPath.GetFullName(path, date, FileType.zip_csv);
                if (!File.Exists(name))
                {
                    name = SyncPath.GetFullName(path, date, FileType.excel);
                    if (!File.Exists(name))
                    {
                        return new Result<IImportDataEx, DALError>(DALError.FileNoExistError,
                            string.Format("Не существует файла с именем {0}", name));
                    }

                    return (new ExcelImporterEx(ParseType.SAX)).Read(name);
                }

                return (new ZipImporter(progress, token)).Read(name,
                    importDataConf.Password ?? Conf.ZipExportConf?.Password, channelNumbers);
            }

            name = SyncPath.GetFullName(path, date, fileType);
            if (!File.Exists(name))
            {
                return new Result<IImportDataEx, DALError>(DALError.FileNoExistError,
                    string.Format("Не существует файла с именем {0}", name));
            }

            switch (fileType)
            {
                case FileType.excel:
                    return new Result<IImportDataEx, DALError>(DALError.UncorrectFileTypeError, "Некорректный тип файла");

                case FileType.zip_csv:
                    return (new ZipImporter(progress, token)).Read(name,
                        importDataConf.Password ?? Conf.ZipExportConf?.Password, channelNumbers);
            }

            return new Result<IImportDataEx, DALError>(DALError.UnknownFileTypeError, "Ошибка определения типа файла");
        }

        /// <summary>
        /// Runs the synchronous reader on the thread pool. The token goes only to the reader, not
        /// to Task.Run.
        /// </summary>
        public async Task<Result<IImportDataEx, DALError>> GetAsyncDataFromFile(IProgress<int> progress, IDayInfo dayInfo,
            ImportDataConf importDataConf, CancellationToken token)
        {
            return await Task.Run(() => { return GetDataFromFile(progress, dayInfo, importDataConf, token); });
        }
        public async Task<Result<IImportDataEx, DALError>> GetAsyncDataFromFile(IProgress<int> progress, IDayInfo dayInfo,
            ImportDataConf importDataConf, int channelNumber, CancellationToken token)
        {
            return await Task.Run(() => { return GetDataFromFile(progress, dayInfo, importDataConf, channelNumber, token); });
        }
        public async Task<Result<IImportDataEx, DALError>> GetAsyncDataFromFile(IProgress<int> progress, IDayInfo dayInfo,
            ImportDataConf importDataConf, int[] channelNumbers, CancellationToken token)
        {
            return await Task.Run(() => { return GetDataFromFile(progress, dayInfo, importDataConf, channelNumbers, token); });
        }

        /// <summary>
        /// Polls every 250 ms until neither the timer flag nor either manager is running, then
        /// returns the waited time counted in steps: three polls give 750, and no wait gives 0.
        /// </summary>
        public async Task<DALResult> WaitSync()
        {
            int step = 250;
            int index = 0;

            while (IsAsyncRunning || IsRunning)
            {
                await Task.Delay(step);
                index++;
            }

            return new DALResult(index * step);
        }

        /// <summary>
        /// Returns the subfolder name DirName, not the drive Path.
        /// </summary>
        public string GetPath()
        {
            return DirName;
        }
        /// <summary>
        /// Checks in this order: a blank name, then a running sync, then a running timer; each
        /// returns its own error code with an empty message. On success it returns the new name's
        /// length, so "data" gives 4.
        /// </summary>
        public DALResult SetPath(string outPath)
        {
            if (string.IsNullOrWhiteSpace(outPath))
                return new DALResult(DALError.SyncOutPathError, string.Empty);

            if (IsAsyncRunning || IsRunning)
                return new DALResult(DALError.SyncIsRunning, string.Empty);

            if (sdDataSyncManager.IsTimerRunning)
                return new DALResult(DALError.SyncTimerIsRunning, string.Empty);

            DirName = outPath;

            return new DALResult(DirName.Length);
        }

        /// <summary>
        /// Delegates the check of date-named files of a given type against minSize to the file
        /// manager.
        /// </summary>
        public DALResult CheckFiles(string outPath, DateTime date, FileType fileType, long minSize)
        {
            return fileDataSyncManager.CheckFiles(outPath, date, fileType, minSize);
        }

        #endregion

        #region ISdDataSyncListener

        /// <summary>
        /// Called after a timer run by an SdDataSyncManager built with this instance. Every exit
        /// clears IsAsyncRunning before the outer listener hears the result, so waits polling that
        /// flag can end. Files are copied into Path/DirName only for a non-zero result that is not
        /// an error or still running and has both a Path and a conf; the result of that copy
        /// replaces the database result.
        /// </summary>
        public void OnResultByTimer(DALResult result)
        {
            if (result.IsError || result.Data == 0)
            {
                IsAsyncRunning = false;
                listener?.OnResultByTimer(result);
                return;
            }

            // Checked apart from IsError, as in ForcedSync, because a result not flagged as an
            // error can still carry this code.
            if (result.ErrorCode == DALError.SyncIsRunning)
            {
                IsAsyncRunning = false;
                listener?.OnResultByTimer(result);
                return;
            }

            var path = Path;
            if (string.IsNullOrEmpty(path))
            {
                IsAsyncRunning = false;
                listener?.OnResultByTimer(result);
                return;
            }

            var conf = Conf;
            if (conf == null)
            {
                IsAsyncRunning = false;
                // A missing conf is reported as SyncInPathError instead of forwarding the database
                // result.
                listener?.OnResultByTimer(new DALResult(DALError.SyncInPathError, "Не корректный путь"));
                return;
            }

            var syncResult = FileSync(conf, path, DirName);
            IsAsyncRunning = false;
            listener?.OnResultByTimer(syncResult);
        }

        /// <summary>
        /// Set before forwarding, so anything triggered by the listener already sees a run in
        /// progress; OnResultByTimer clears it.
        /// </summary>
        public void OnStartByTimer()
        {
            IsAsyncRunning = true;
            listener?.OnStartByTimer();
        }

        #endregion

        #region ваще приватные методы

        /// <summary>
        /// Shared body of the public FullSync and FullAsync. With force or active sync, the
        /// database export runs first, and an error, zero or still-running result stops there.
        /// Without them, it refuses only while the database manager is busy. Files are then copied
        /// to path as given, with no subfolder.
        /// </summary>
        private DALResult FullSync(ISdDataSyncConf conf, string path, long ticks = 0, bool force = false)
        {
            if (force || IsSyncActive)
            {
                var result = sdDataSyncManager.Sync(conf, ticks);
                if (result.IsError || result.Data == 0)
                    return result;

                if (result.ErrorCode == DALError.SyncIsRunning)
                    return result;
            }
            else
            {
                // Returned with OperationResultState.IN_PROGRESS, which makes FullAsync wait and
                // retry.
                if (sdDataSyncManager.IsRunning)
                    return new DALResult(false, DALError.SyncIsRunning, "Синхронизация уже запущена", OperationResultState.IN_PROGRESS);
            }

            var syncResult = fileDataSyncManager.Sync(conf, path);

            LastSyncFilesSize = syncResult.Data;

            return syncResult;
        }

        /// <summary>
        /// The same wait-and-retry as Async, wrapped around FullSync with the force flag.
        /// </summary>
        protected async Task<DALResult> FullAsync(ISdDataSyncConf conf, string path, int delay = 0, long ticks = 0, bool force = false)
        {
            if (string.IsNullOrEmpty(path))
                return new DALResult(DALError.SyncOutPathError, "Не корректный путь");

            if (delay > 0)
                await Task.Delay(delay);

            return await Task.Run(
                async () =>
                {
                    var result = FullSync(conf, path, ticks, force);
                    if (result.ErrorCode == DALError.SyncIsRunning)
                    {
                        do
                        {
                            await Task.Delay(250);
                        } while (IsAsyncRunning || IsRunning);

                        if (CurrentResult != null && CurrentResult.IsError)
                            return CurrentResult;

                        result = FileSync(conf, path, null);
                    }
                    return result;
                }
            );
        }

        /// <summary>
        /// Copies into path combined with dirName and records the copied size; a null or empty
        /// dirName uses path itself.
        /// </summary>
        protected DALResult FileSync(ISdDataSyncConf conf, string path, string dirName)
        {
            if (string.IsNullOrEmpty(path))
                return new DALResult(DALError.SyncOutPathError, "Не корректный путь");

            var name = GetFullOutPath(path, dirName);

            var result = fileDataSyncManager.Sync(conf, name);
            LastSyncFilesSize = result.Data;

            return result;
        }

        /// <summary>
        /// Builds a DayInfo with FileType.all, whose IsExcel, IsZipCsv and IsCsv are each true when
        /// all contains that type's bits.
        /// </summary>
        protected IDayInfo GetDayInfo(string path, DateTime date)
        {
            return new DayInfo(date, path, FileType.all);
        }

        /// <summary>
        /// For path E:\ and name data, Path.Combine gives E:\data; a null or empty name returns
        /// path unchanged.
        /// </summary>
        protected string GetFullOutPath(string path, string name)
        {
            if (string.IsNullOrEmpty(name))
                return path;

            return System.IO.Path.Combine(path, name);
        }

        #endregion
    }

    /// <summary>
    /// Plain record of one day's file: date, folder and type flags, with no file access.
    /// </summary>
    class DayInfo : IDayInfo
    {
        public DateTime Date { get; private set; }
        public string Path { get; private set; }
        public FileType FileType { get; private set; }

        /// <summary>
        /// Flag test that is true only when every bit of FileType.excel is set in FileType, so a
        /// combined value can make several of these true at once.
        /// </summary>
        public bool IsExcel => (FileType & FileType.excel) == FileType.excel;

        public bool IsZipCsv => (FileType & FileType.zip_csv) == FileType.zip_csv;

        public bool IsCsv => (FileType & FileType.csv) == FileType.csv;

        internal DayInfo(DateTime date, string path, FileType fileType)
        {
            Date = date;
            Path = path;
            FileType = fileType;
        }
    }
}
