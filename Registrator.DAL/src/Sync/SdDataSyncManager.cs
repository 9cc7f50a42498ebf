/*
 * Writes measurement, measurement-configuration and event records from the database managers into
 * one export file per day (xlsx, csv or a password-protected zip of csv files) in a sync
 * directory, and deletes day files older than the configured number of days. Sync picks how many
 * days to rebuild from the newest existing file date, SyncByPeriod rebuilds a chosen time range,
 * and ForcedSync writes caller-supplied data split into days. These three sync paths end in
 * InnerSyncDataByDate: one overload loads channels and records through the locked virtual getters,
 * the other runs the exporters and copies their output to the final file name with retries. A
 * timer, one hour by default, calls Async with Conf and reports start and result to the listener.
 * Conf is taken from the constructor, from ChangeConf, or from the first call that passes a valid
 * conf while Conf is null.
 */
using Jalmenex.Base;
using Jalmenex.Base.Extensions;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Exporter;
using Registrator.DAL.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace Registrator.DAL.Sync
{
    /// <summary>
    /// Builds on BaseDataSyncManager, which supplies the ListFiles, ListFilesByType,
    /// PlatformFileExist and DateFormat members used below.
    /// </summary>
    public class SdDataSyncManager : BaseDataSyncManager, ISdDataSyncManager
    {
		/// <summary>
		/// Shared by all instances and used only to name temporary zip files as temp_N, with N from
		/// 0 up to 249999999.
		/// </summary>
		private static readonly Random random = new Random();
        /// <summary>
        /// Any of the four managers may be null; the matching Get* method below then returns
        /// DbDefineError instead of querying.
        /// </summary>
        private readonly IChannelDbManager channelDbManager;
        private readonly IDataDbManager dataDbManager;
        private readonly IDataConfDbManager dataConfDbManager;
        private readonly IEventDataDbManager eventDataDbManager;

        /// <summary>
        /// Receives OnStartByTimer and OnResultByTimer from timer runs; every call goes through a
        /// null-conditional, so a null listener is allowed.
        /// </summary>
        protected readonly ISdDataSyncListener listener;
        /// <summary>
        /// Shared with the Excel and zip exporters; its DateTime is overwritten with the exported
        /// day's ticks before each of those exporters is built.
        /// </summary>
        private readonly IRegistratorInfo registratorInfo;
        /// <summary>
        /// Set by StartGroupChannel and cleared by StopGroupChannel; whatever value it holds is
        /// passed into every ExportDataEx built from the database.
        /// </summary>
        private IChannelGroups channelGroups;

        /// <summary>
        /// 3.6E+06 ms is one hour, the interval until StartTimer or SetTimerInterval changes it;
        /// the constructor attaches the handler but does not start the timer.
        /// </summary>
        private readonly System.Timers.Timer timer = new System.Timers.Timer(3.6E+06);
        /// <summary>
        /// Readonly and set to true here, so the exporters write into a memory stream or a
        /// temporary file, which is then saved or copied to the final day file with retries.
        /// </summary>
        private readonly bool isFileShareAccess = true;
        /// <summary>
        /// Each lock serializes one kind of database query, so channel, measurement,
        /// measurement-configuration and event reads can run in parallel with each other but not
        /// with themselves.
        /// </summary>
        private readonly object channelLock = new object();
        private readonly object dataLock = new object();
        private readonly object dataConfLock = new object();
        private readonly object eventLock = new object();

        /// <summary>
        /// Default configuration used when a null conf is passed and by the timer handler.
        /// </summary>
        public ISdDataSyncConf Conf { get; private set; }

        /// <summary>
        /// Cleared to null when Sync starts and set to its final result, including the error result
        /// from a caught exception.
        /// </summary>
        internal DALResult CurrentResult { get; private set; }

        /// <summary>
        /// True only while Sync is inside its try block; a second Sync call during that time
        /// returns an IN_PROGRESS result.
        /// </summary>
        public bool IsRunning { get; private set; }
        /// <summary>
        /// Set just before the background Sync starts and cleared after it completes, so it stays
        /// false during the optional delay in Async.
        /// </summary>
        public bool IsAsyncRunning { get; private set; }

        /// <summary>
        /// Seconds spent loading database data in the most recent InnerSyncDataByDate call; it is
        /// reset per day, so after a multi-day sync it holds only the last day's value.
        /// </summary>
        public double DbDataDuration { get; private set; }
        /// <summary>
        /// Seconds spent writing files in the most recent day export; it is set in a finally block,
        /// so it is also recorded when the export fails or throws.
        /// </summary>
        public double ExportDataDuration { get; private set; }

        #region  Конструкторы и деструкторы

        /// <summary>
        /// conf may be null; sync calls then need a conf with a non-empty path, and the first valid
        /// one becomes Conf.
        /// </summary>
        public SdDataSyncManager(
            ISdDataSyncListener listener,
            IRegistratorInfo registratorInfo,
            IChannelDbManager channelDbManager,
            IDataDbManager dataDbManager,
            IDataConfDbManager dataConfDbManager,
            IEventDataDbManager eventDataDbManager, ISdDataSyncConf conf = null)
        {
            this.listener = listener;
            this.registratorInfo = registratorInfo;

            this.channelDbManager = channelDbManager;
            this.dataDbManager = dataDbManager;
            this.dataConfDbManager = dataConfDbManager;
            this.eventDataDbManager = eventDataDbManager;

            Conf = conf;

            // Init attaches the timer handler here, so StartTimer works on any constructed
            // instance.
            Init();
        }


        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="registratorInfo">Данные о регистраторе</param>
        /// <param name="listener">Слушатель событий синхронизации</param>
        /// <param name="channelDbManager">Менеджер базы данных конфигурайии каналов</param>
        /// <param name="dataDbManager">Менеджер базы данных измерений</param>
        /// <param name="dataConfDbManager">Менеджер базы данных конфигурации измерений</param>
        /// <param name="eventDataDbManager">Менеджер базы данных аварий</param>
        /// <param name="path">Путь синхронизации</param>
        public SdDataSyncManager(
            IRegistratorInfo registratorInfo,
            ISdDataSyncListener listener,
            IChannelDbManager channelDbManager,
            IDataDbManager dataDbManager,
            IDataConfDbManager dataConfDbManager,
            IEventDataDbManager eventDataDbManager,
            string path) : this(listener, registratorInfo,
                channelDbManager, dataDbManager, dataConfDbManager, eventDataDbManager,
                new SdDataSyncConf(path))
        { }

        /// <summary>
        /// Stops and releases the timer when the instance is finalized.
        /// </summary>
        ~SdDataSyncManager()
        {
            timer.Stop();
            timer.Dispose();
        }
        #endregion  Конструкторы и деструкторы

        /// <summary>
        /// IsSyncActive starts as true and is changed afterwards only by StartSync and StopSync.
        /// </summary>
        private void Init()
        {
            IsSyncActive = true;

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so InnerHandleTimer runs
            // in parallel with anything the caller is doing.
            timer.Elapsed += (sender, e) => InnerHandleTimer();
        }
        /// <summary>
        /// Builds a conf for the given directory but takes the file type and the csv, Excel and zip
        /// settings from Conf; when Conf is null, the null-conditional chain passes null settings.
        /// </summary>
        public Result<bool, DALError> IsSync(string path, long ticks = 0)
        {
            if (string.IsNullOrEmpty(path))
            {
                return new Result<bool, DALError>(DALError.SyncInPathError, "Не корректный путь");
            }
            //Пример пути: C:/1/
            var conf = new SdDataSyncConf(path, SyncPath.GetFileType(Conf), Conf?.CsvExportConf, Conf?.ExcelExportConf, Conf?.ZipExportConf.Password);

            return IsSync(conf, ticks);
        }

        /// <summary>
        /// Returns true when a day file needed for conf.FileType is missing or shorter than 756
        /// bytes, which means a sync is needed, and false when every needed file is present at that
        /// size or larger. Example: with excel_zip, a zip of 1000 bytes and no xlsx gives true.
        /// </summary>
        public Result<bool, DALError> IsSync(ISdDataSyncConf conf, long ticks = 0)
        {
            try
            {
                // A null conf falls back to Conf; the first valid conf seen while Conf is null
                // becomes the default.
                if (conf == null) conf = Conf;
                if (conf == null || string.IsNullOrEmpty(conf.Path))
                {
                    return new Result<bool, DALError>(DALError.SyncInPathError, "Не корректный путь");
                }

                if (Conf == null) Conf = conf;

                var dirPath = conf.Path;
                // Zero or negative ticks mean today at midnight; any other value keeps its time of
                // day and is passed to GetFullName as given.
                var date = ticks <= 0 ? DateTime.Today : new DateTime(ticks);
                var toRead = conf.FileType;

                // The all and excel_zip types both need a zip file and an xlsx file for the day.
                if (toRead == FileType.all || toRead == FileType.excel_zip)
                {
                    FileInfo fileInfo = new FileInfo(SyncPath.GetFullName(dirPath, date, FileType.zip_csv));
                    // A file below 756 bytes is treated the same as a missing one.
                    if (!fileInfo.Exists || fileInfo.Length < 756)
                    {
                        return new Result<bool, DALError>(true);
                    }

                    fileInfo = new FileInfo(SyncPath.GetFullName(dirPath, date, FileType.excel));
                    if (!fileInfo.Exists || fileInfo.Length < 756)
                    {
                        return new Result<bool, DALError>(true);
                    }

                    return new Result<bool, DALError>(false);
                }
                else if (toRead == FileType.excel_csv)
                {
                    FileInfo fileInfo = new FileInfo(SyncPath.GetFullName(dirPath, date, FileType.csv));
                    if (!fileInfo.Exists || fileInfo.Length < 756)
                    {
                        return new Result<bool, DALError>(true);
                    }

                    fileInfo = new FileInfo(SyncPath.GetFullName(dirPath, date, FileType.excel));
                    if (!fileInfo.Exists || fileInfo.Length < 756)
                    {
                        return new Result<bool, DALError>(true);
                    }

                    return new Result<bool, DALError>(false);
                }
                else
                {
                    // Every other type is checked as a single file with that type's name.
                    FileInfo fileInfo = new FileInfo(SyncPath.GetFullName(dirPath, date, toRead));
                    if (!fileInfo.Exists || fileInfo.Length < 756)
                    {
                        return new Result<bool, DALError>(true);
                    }

                    return new Result<bool, DALError>(false);
                }

            }
            catch (Exception ex)
            {
                // Any exception, for example from FileInfo on a malformed path, becomes a
                // SyncInError result carrying the exception message instead of a bool.
                return new Result<bool, DALError>(DALError.SyncInError, ex.Message);
            }
        }

        /// <summary>
        /// Uses the same conf-building rule as IsSync(string): the path comes from the argument and
        /// everything else comes from Conf.
        /// </summary>
        public DALResult Sync(string path, long ticks = 0)
        {
            if (string.IsNullOrEmpty(path))
            {
                return new DALResult(DALError.SyncInPathError, "Не корректный путь");
            }

            //Пример пути: C:/1/
            var conf = new SdDataSyncConf(path, SyncPath.GetFileType(Conf), Conf?.CsvExportConf, Conf?.ExcelExportConf, Conf?.ZipExportConf.Password);


            return Sync(conf, ticks);
        }

        /// <summary>
        /// Chooses how many days to rebuild from the newest day file that survives the old-file
        /// cleanup, then writes them through InnerSyncDataByDays.
        /// </summary>
        public DALResult Sync(ISdDataSyncConf conf, long ticks = 0)
        {
            if (conf == null) conf = Conf;
            if (conf == null || string.IsNullOrEmpty(conf.Path))
            {
                return new DALResult(DALError.SyncInPathError, "Не корректный путь");
            }

            if (Conf == null) Conf = conf;

            // The flag is checked before being set and without a lock, and the call returns
            // immediately rather than waiting for the running sync.
            if (IsRunning)
            {
                return new DALResult(false, DALError.SyncIsRunning, "Синхронизация уже запущена", OperationResultState.IN_PROGRESS);
            }

            try
            {
                IsRunning = true;
                CurrentResult = null;

                var dirPath = conf.Path;
                var date = ticks <= 0 ? DateTime.Today : new DateTime(ticks);

                // The cleanup below deletes and then drops entries from index 0, and the last
                // entry is read as the newest date, so the file list is expected in ascending date
                // order.
                var files = ListFiles(dirPath, conf.FileType);

                // Удаляем старые архивы
                var filesRemoved = RemoveOldFiles(conf, files, dirPath, DateTime.Today);

                for (var i = 0; i < filesRemoved; i++)
                {
                    files.RemoveAt(0);
                }

                // With no day files left, the full retention window of conf.Days days ending at
                // date is rebuilt.
                if (files.Count == 0)
                {
                    CurrentResult = InnerSyncDataByDays(conf.Days, date, conf);
                }
                else
                {
                    // File names without extension are day stems in DateFormat; a stem that does
                    // not parse throws and ends in the SyncInError catch below.
                    var lastDate = DateTime.ParseExact(files[files.Count - 1], DateFormat, null);
                    // The newest file is for the sync day itself, so only that day is rewritten.
                    if (lastDate.Ticks == date.Ticks)
                    {
                        CurrentResult = InnerSyncDataByDays(1, date, conf);
                    }
                    else
                    {
                        // Example: newest file on the 10th and date the 14th gives 4 days, then
                        // InnerSyncDataByDays(5), which rewrites the 10th through the 13th and
                        // then the 14th, including the newest file's day.
                        var days = (date - lastDate).Days;
                        if (days > 1)
                        {
                            CurrentResult = InnerSyncDataByDays(1 + days, date, conf);

                        }
                        else
                        {
                            // A gap of 0 or 1 day, or a newest file later than date, rewrites date
                            // and the day before it.
                            CurrentResult = InnerSyncDataByDays(2, date, conf);
                        }
                    }
                }

                return CurrentResult;
            }
            catch (Exception ex)
            {
                // The error result is stored in CurrentResult as well as returned, so a caller
                // polling CurrentResult sees the failure.
                CurrentResult = new DALResult(DALError.SyncInError, ex.Message);
                return CurrentResult;
            }
            finally
            {
                // Cleared in finally, so an exception cannot leave Sync permanently marked as
                // running.
                IsRunning = false;
            }
        }

        public bool IsSyncActive { get; private set; }

        public bool IsTimerRunning => timer.Enabled;

        #region Запуск и остановка синхронизации и таймера

        /// <summary>
        /// Запустить синхронизацию
        /// </summary>
        public void StartSync() => IsSyncActive = true;

        /// <summary>
        /// Остановить синхронизацию
        /// </summary>
        public void StopSync() => IsSyncActive = false;

        /// <summary>
        /// Запустить таймер синхронизации
        /// </summary>
        /// <param name="interval"></param>
        public void StartTimer(int interval = -1)
        {
            // Zero or negative keeps the current interval, which is one hour until changed.
            if (interval > 0) timer.Interval = interval;
            timer.Start();
        }

        /// <summary>
        /// Установить период таймера
        /// </summary>
        /// <param name="interval"></param>
        public void SetTimerInterval(int interval) => timer.Interval = interval;

        /// <summary>
        /// Установить период таймера
        /// </summary>
        /// <param name="timeSpan"></param>
        public void SetTimerInterval(TimeSpan timeSpan) => SetTimerInterval((int)timeSpan.TotalMilliseconds);

        /// <summary>
        /// Остановить таймер синхронизации
        /// </summary>
        public void StopTimer()
        {
            // A tick already queued can still arrive after this; InnerHandleTimer checks
            // timer.Enabled and drops it.
            timer.Enabled = false;
            timer.Stop();
        }
        #endregion Запуск и остановка синхронизации и таймера

        /// <summary>
        /// delay is in milliseconds and is awaited before the sync starts; Sync then runs on the
        /// thread pool and reports failures through its result.
        /// </summary>
        public async Task<DALResult> Async(ISdDataSyncConf conf, int delay = 0, long ticks = 0)
        {
            if (delay > 0)
            {
                await Task.Delay(delay);
            }
            IsAsyncRunning = true;
            var result = await Task.Run(() => Sync(conf, ticks));
            IsAsyncRunning = false;
            return result;
        }
        public async Task<DALResult> Async(string path, int delay = 0, long ticks = 0)
        {
            if (string.IsNullOrEmpty(path))
            {
                return new DALResult(DALError.SyncInPathError, "Не корректный путь");
            }
            // Same conf-building rule as IsSync(string); an empty path is rejected before any
            // delay.
            var conf = new SdDataSyncConf(path, SyncPath.GetFileType(Conf), Conf?.CsvExportConf, Conf?.ExcelExportConf, Conf?.ZipExportConf.Password);

            return await Async(conf, delay, ticks);
        }

        /// <summary>
        /// Writes caller-supplied data without reading the database, either into one day file or
        /// split into one file per calendar day. Channel configuration is required, while empty
        /// measurements succeed with 0. The first and last measurements are taken as the start and
        /// end of the span.
        /// </summary>
        public DALResult ForcedSync(ISdDataSyncConf conf, IExportDataEx data, long ticks = 0)
        {
            if (data.ChannelConf == null || !data.ChannelConf.Any())
            {
                return new DALResult(DALError.NoDataError, "Отсутствуют данные конфигурации каналов");
            }

            if (data.Data == null || !data.Data.Any())
            {
                return new DALResult(0);
            }

            var startData = data.Data.First();
            var endData = data.Data.Last();

            var startDay = new DateTime(startData.DateTime);
            var endDay = new DateTime(endData.DateTime);

            // Если разница по-времени в одних сутках
            if ((endDay - startDay).TotalHours < 24 - startDay.Hour)
            {
                return InnerSyncDataByDate(startDay, conf, conf.FileType ,data);
            }

            // Otherwise walks calendar days from midnight of the start day while the day is before
            // the last measurement's time.
            var day = new DateTime(startDay.Year, startDay.Month, startDay.Day);
            var recordCount = 0;
            while (day.Ticks < endDay.Ticks)
            {
                // Each pass writes only the records that fall inside that calendar day.
                var result = InnerSyncDataByDate(day, conf, conf.FileType, GetDataByDay(data, day));
                // The first failing day stops the loop; files already written for earlier days
                // remain.
                if (result.IsError)
                {
                    return result;
                }
                // In file-share mode each day's number is the size in bytes of the written files,
                // so the total is a byte sum rather than a record count.
                recordCount += result.Data;

                day = day.AddDays(1);
            }

            return new DALResult(recordCount);
        }

        /// <summary>
        /// Deletes the files of every type for today and the Days minus 1 days before it. The count
        /// is the number of delete attempts, not of files that existed. Example: Days = 3 covers
        /// today and the two days before, giving 9.
        /// </summary>
        public DALResult Clear()
        {
            try
            {
                // When Conf is null, Days falls back to DataTimeConf.DAYS, but Conf.Path then
                // throws and the catch turns that into SyncInError.
                var days = Conf?.Days ?? DataTimeConf.DAYS;
                var now = DateTime.Today;
                var deletedCount = RemoveFilesByType(Conf.Path, now, FileType.all);
                for (var i = 1; i < days; i++)
                {
                    deletedCount += RemoveFilesByType(Conf.Path, now.AddDays(-1 * i), FileType.all);
                }

                return new DALResult(deletedCount);
            }
            catch (Exception ex)
            {
                return new DALResult(DALError.SyncInError, ex.Message);
            }
        }

        public IChannelGroups ChannelGroups => channelGroups;

        /// <summary>
        /// The groups are attached to every export built from the database from now on;
        /// StopGroupChannel sets them back to null.
        /// </summary>
        public void StartGroupChannel(IChannelGroups groups)
        {
            channelGroups = groups;
        }
        public void StopGroupChannel()
        {
            channelGroups = null;
        }


        public long BeginDateTime { get; private set; }
        public long EndDateTime { get; private set; }

        /// <summary>
        /// Stores the two times as ticks in BeginDateTime and EndDateTime; SyncByPeriod takes its
        /// own arguments rather than these properties.
        /// </summary>
        public void SetPeriod(DateTime beginDateTime, DateTime endDateTime)
        {
            BeginDateTime = beginDateTime.Ticks;
            EndDateTime = endDateTime.Ticks;
        }
        /// <summary>
        /// Rebuilds the day files covering beginDateTime to endDateTime. It deletes the begin day,
        /// the end day and every day after the end up to today, then writes the first day from the
        /// begin time and the last day up to the end time. Middle days are written according to
        /// which files already exist. Exceptions from file operations propagate to the caller,
        /// because this method has no catch.
        /// </summary>
        public DALResult SyncByPeriod(ISdDataSyncConf conf, DateTime beginDateTime, DateTime endDateTime)
        {
            if (conf == null) conf = Conf;
            if (conf == null || string.IsNullOrEmpty(conf.Path))
            {
                return new DALResult(DALError.SyncInPathError, "Не корректный путь");
            }

            // Both times must have positive ticks, and the period must be at least one minute
            // long.
            if (beginDateTime.Ticks <= 0 || endDateTime.Ticks <= 0 ||
                endDateTime - beginDateTime < TimeSpan.FromMinutes(1))
            {
                return new DALResult(DALError.SyncPeriodError, "Не корректный период");
            }

            // Channel configuration is loaded once and reused for every day of the period.
            var channelConfDataResult = GetChannelConfData();
            if (channelConfDataResult.IsError)
            {
                return DALResult.ConvertErrorResult(channelConfDataResult);
            }

            var channelConfData = channelConfDataResult.Data;
            var dirPath = conf.Path;
            var files = ListFiles(dirPath, conf.FileType);

            // Удаляем старые архивы
            var filesRemoved = RemoveOldFiles(conf, files, dirPath, endDateTime, true);

            for (var i = 0; i < filesRemoved; i++)
            {
                files.RemoveAt(0);
            }

            var begin = beginDateTime; var end = endDateTime;

            // The begin day's files are deleted so that the first day is always rewritten starting
            // from the begin time.
            RemoveFilesByDate(dirPath, begin.Date);

            // Example: an end on the 10th with today being the 12th deletes the 11th and the 12th,
            // so no file newer than the period remains.
            var currentDate = end.Date.AddDays(1);
            while (currentDate.Ticks <= DateTime.Today.Ticks)
            {
                RemoveFilesByDate(dirPath, currentDate);

                currentDate = currentDate.AddDays(1);
            }
            // Days are counted from midnight of the begin day. Example: begin on the 10th at 15:00
            // and end on the 10th at 18:00 give 0, so one file is written holding data from 15:00
            // to 18:00.
            var days = (end - begin.Date).Days;
            if (days < 1)
            {
                return InnerSyncDataByDate(channelConfData, begin, conf, conf.FileType, end.Ticks);
            }

            // The end day's files are deleted as well, since that day will be rewritten only up to
            // the end time.
            RemoveFilesByDate(dirPath, end.Date);

            var recordCount = 0;
            // Exactly one day boundary: the begin day is written from the begin time to midnight,
            // and the next day from midnight to the end time.
            if (days < 2)
            {
                // Запись по первым суткам
                var result = InnerSyncDataByDate(channelConfData, begin, conf, conf.FileType);
                if (result.IsError) return result;
                recordCount += result.Data;

                // Запись по последним суткам
                result = InnerSyncDataByDate(channelConfData, begin.AddDays(1).Date, conf, conf.FileType, end.Ticks);
                if (result.IsError) return result;
                recordCount += result.Data;

                return new DALResult(recordCount);
            }

            // With no files left after cleanup, every day is written. endValue stays 0, meaning
            // the whole day, until the next midnight reaches or passes the end, which also stops
            // the loop. Example: begin on the 10th at 12:00 and end on the 13th at 06:00 write the
            // 10th from 12:00, the 11th and 12th in full, and the 13th to 06:00.
            if (files.Count == 0)
            {
                // Запись по первым суткам
                var result = InnerSyncDataByDate(channelConfData, begin, conf, conf.FileType);
                if (result.IsError) return result;
                recordCount += result.Data;

                var date = begin.AddDays(1).Date;
                var endValue = 0L;

                while (date.Ticks <= end.Ticks && endValue == 0)
                {
                    var exportDate = date.Date;
                    date += TimeSpan.FromDays(1);
                    if (date.Ticks >= end.Ticks)
                    {
                        endValue = end.Ticks;
                    }
                    result = InnerSyncDataByDate(channelConfData, exportDate, conf, conf.FileType, endValue);
                    if (result.IsError) return result;
                    recordCount += result.Data;
                }

                return new DALResult(recordCount);
            }
            else
            {
                // Запись по первым суткам
                var result = InnerSyncDataByDate(channelConfData, begin, conf, conf.FileType);
                if (result.IsError) return result;
                recordCount += result.Data;

                var date = begin.AddDays(1).Date;

                while (date.Ticks <= end.Ticks)
                {
                    var beginDate = date;
                    date += TimeSpan.FromDays(1);
                    // The next midnight has reached the end, so this is the last day; it is
                    // written up to the end time and the loop stops.
                    if (date.Ticks >= end.Ticks)
                    {
                        // Дошли до последней суток
                        result = InnerSyncDataByDate(channelConfData, beginDate, conf, conf.FileType, end.Ticks);
                        if (result.IsError) return result;
                        recordCount += result.Data;

                        break;
                    }

                    // Builds the day's path without an extension; the checks below add each
                    // extension themselves.
                    var file = SyncPath.GetFullName(dirPath, beginDate);
                    var fileType = conf.FileType;
                    // For all and excel_zip: when both .zip and .xlsx exist, the day is skipped.
                    // When only .zip exists, only excel is written. When only .xlsx exists, only
                    // zip_csv is written. When neither exists, the full type is written.
                    if (fileType == FileType.all || fileType == FileType.excel_zip)
                    {
                        //Если в выгрузках всего остуствуют файлы экспорта
                        var isExcelFileExist = PlatformFileExist(file + ".zip");
                        var isCsvFileExist = PlatformFileExist(file + ".xlsx");
                        var rewriteType = fileType;
                        if (!(isExcelFileExist & isCsvFileExist))
                        {
                            if (isExcelFileExist) rewriteType = FileType.excel;
                            else if (isCsvFileExist) rewriteType = FileType.zip_csv;

                            result = InnerSyncDataByDate(channelConfData, beginDate, conf, rewriteType);
                            if (result.IsError) return result;
                            recordCount += result.Data;
                        }
                    }
                    else if (fileType == FileType.excel_csv)
                    {
                        //Если в выгрузках всего остуствуют файлы экспорта
                        var isCsvFileExist = PlatformFileExist(file + ".csv");
                        var isExcelFileExist = PlatformFileExist(file + ".xlsx");
                        var rewriteType = fileType;
                        if (!(isCsvFileExist & isExcelFileExist))
                        {
                            if (isCsvFileExist) rewriteType = FileType.excel;
                            else if (isExcelFileExist) rewriteType = FileType.csv;
                            result = InnerSyncDataByDate(channelConfData, beginDate, conf, rewriteType);
                            if (result.IsError) return result;
                            recordCount += result.Data;
                        }
                    }
                    else // Корректная синхронизация всевозможных файлов экспорта
                    {
                        // Every other type rewrites the middle day unconditionally.
                        result = InnerSyncDataByDate(channelConfData, beginDate, conf, fileType);
                        if (result.IsError) return result;
                        recordCount += result.Data;
                    }

                }

                return new DALResult(recordCount);
            }

        }

        /// <summary>
        /// Deletes the xlsx, zip and csv files for one day. File.Delete does not throw for a
        /// missing file, but it does throw when the directory itself is missing.
        /// </summary>
        internal void RemoveFilesByDate(string path, DateTime dateTime)
        {
            var excel = Path.Combine(path, dateTime.ToFileDateString(true));
            File.Delete(SyncPath.GetName(excel, FileType.excel));
            File.Delete(SyncPath.GetName(excel, FileType.zip_csv));
            File.Delete(SyncPath.GetName(excel, FileType.csv));
        }

        /// <summary>
        /// Keeps only records whose DateTime lies in [day, day + 1 day); the channel configuration
        /// and groups are passed through unchanged. The Where clauses run lazily, when the exporter
        /// enumerates them.
        /// </summary>
        private IExportDataEx GetDataByDay(IExportDataEx data, DateTime day)
        {
            var startTime = day.Ticks;
            var endTime = day.AddDays(1).Ticks;

            var channelConf = data.ChannelConf;
            var measurements = data.Data?.Where(it => it.DateTime >= startTime && it.DateTime < endTime);
            var confMeasurements = data.DataConf?.Where(it => it.DateTime >= startTime && it.DateTime < endTime);
            var events = data.EventData?.Where(it => it.DateTime >= startTime && it.DateTime < endTime);
            return new ExportDataEx(channelConf, measurements, confMeasurements, events, data.ChannelGroups);
        }


        #region Переопределяемые функции
        /// <summary>
        /// These four getters are virtual, and each holds its own lock around the query. A database
        /// error code is cast into DALError with its message kept.
        /// </summary>
        protected virtual Result<IEnumerable<IChannelConfData>, DALError> GetChannelConfData()
        {
            lock (channelLock)
            {
                if (channelDbManager == null)
                {
                    return new Result<IEnumerable<IChannelConfData>, DALError>(DALError.DbDefineError, "channelDbManager is undefined");
                }

                var channelDataResult = channelDbManager.GetAll();
                if (channelDataResult.IsError)
                {
                    return new Result<IEnumerable<IChannelConfData>, DALError>((DALError)channelDataResult.ErrorCode, channelDataResult.Message);
                }
                return new Result<IEnumerable<IChannelConfData>, DALError>(channelDataResult.Data);
            }
        }

        protected virtual Result<IEnumerable<IChannelData>, DALError> GetData(long startTime, long endTime)
        {
            lock (dataLock)
            {
                if (dataDbManager == null)
                {
                    return new Result<IEnumerable<IChannelData>, DALError>(DALError.DbDefineError, "dataDbManager is undefined");
                }

                var dataResult = dataDbManager.GetAll(startTime, endTime);
                if (dataResult.IsError)
                {
                    return new Result<IEnumerable<IChannelData>, DALError>((DALError)dataResult.ErrorCode, dataResult.Message);
                }

                return new Result<IEnumerable<IChannelData>, DALError>(dataResult.Data);
            }
        }
        protected virtual Result<IEnumerable<IChannelDataConfData>, DALError> GetDataConfData(long startTime, long endTime)
        {
            lock (dataConfLock)
            {
                if (dataConfDbManager == null)
                {
                    return new Result<IEnumerable<IChannelDataConfData>, DALError>(DALError.DbDefineError, "dataConfDbManager is undefined");
                }

                var dataResult = dataConfDbManager.GetAll(startTime, endTime);
                if (dataResult.IsError)
                {
                    return new Result<IEnumerable<IChannelDataConfData>, DALError>((DALError)dataResult.ErrorCode, dataResult.Message);
                }

                return new Result<IEnumerable<IChannelDataConfData>, DALError>(dataResult.Data);
            }
        }
        protected virtual Result<IEnumerable<IEventData>, DALError> GetEventData(long startTime, long endTime)
        {
            lock (eventLock)
            {
                if (eventDataDbManager == null)
                {
                    return new Result<IEnumerable<IEventData>, DALError>(DALError.DbDefineError, "eventDataDbManager is undefined");
                }

                var dataResult = eventDataDbManager.GetAll(startTime, endTime);
                if (dataResult.IsError)
                {
                    return new Result<IEnumerable<IEventData>, DALError>((DALError)dataResult.ErrorCode, dataResult.Message);
                }

                return new Result<IEnumerable<IEventData>, DALError>(dataResult.Data);
            }
        }
        #endregion Переопределяемые функции
        /// <summary>
        /// Loads measurements for the range first. With no measurements, only events are loaded.
        /// With measurements, it also loads configuration records and events, and fills in missing
        /// per-channel configuration.
        /// </summary>
        private Result<IExportDataEx, DALError> GetExportData(IEnumerable<IChannelConfData> channelConfData, DateTime date, long endDate = 0)
        {
            // An endDate is used only when it is after date; otherwise the range ends at the next
            // midnight. Example: the 10th at 15:00 with endDate 0 ends at the 11th at 00:00.
            var endValue = endDate > date.Ticks ? endDate : date.Date.AddDays(1).Ticks;

            var dataResult = GetData(date.Ticks, endValue);
            if (dataResult.IsError)
            {
                return new Result<IExportDataEx, DALError>(dataResult.ErrorCode, dataResult.Message);
            }

            var data = dataResult.Data;

            // В данном контексте измерения отсутствуют (нулевой импорт)
            if (!data.Any())
            {
                var events = GetEventData(date.Ticks, endValue);
                if (events.IsError)
                {
                    return new Result<IExportDataEx, DALError>(events.ErrorCode, events.Message);
                }

                if (events.Data.Any())
                {
                    return new Result<IExportDataEx, DALError>(
                         new ExportDataEx(channelConfData, new List<IChannelData>(), new List<IChannelDataConfData>(), events.Data, ChannelGroups));

                }

                return new Result<IExportDataEx, DALError>(new ExportDataEx(channelConfData, null, null, null, ChannelGroups));
            }

            var dataConfResult = GetDataConfData(date.Ticks, endValue);
            if (dataConfResult.IsError)
            {
                return new Result<IExportDataEx, DALError>(dataConfResult.ErrorCode, dataConfResult.Message);
            }
            var dataConf = dataConfResult.Data;

            var newDataConf = new List<IChannelDataConfData>();
            // Only when the range has some configuration records: each channel without one gets
            // the latest earlier record from GetLast. If there is none, it gets a record built
            // from the channel's alarm and warning levels, stamped with date.
            if (dataConf.Any())
            {
                // Пытаемся подтянуть существующие настройки каналов, если вдруг новых не досталось
                foreach (var channel in channelConfData)
                {
                    if (dataConf.FirstOrDefault(it => it.ChannelId == channel.Number) == null)
                    {
                        // This call goes to dataConfDbManager directly, outside dataConfLock and
                        // without the null check used in GetDataConfData.
                        var channelDataConfResult = dataConfDbManager.GetLast(channel.Number, date.Ticks);
                        if (channelDataConfResult.IsError)
                        {
                            return new Result<IExportDataEx, DALError>((DALError)channelDataConfResult.ErrorCode, channelDataConfResult.Message);
                        }
                        if (channelDataConfResult.Data != null)
                        {
                            newDataConf.Add(channelDataConfResult.Data);
                        }
                        else
                        {
                            newDataConf.Add(new ChannelDataConfData((byte)channel.Number, date.Ticks,
                                channel.AlarmMinLevel, channel.AlarmMaxLevel, channel.WarningMinLevel, channel.WarningMaxLevel, 0));
                        }
                    }
                }
            }

            // The filled-in records are placed before the range's own records in the final list.
            if (newDataConf.Any())
            {
                if (dataConf.Any())
                {
                    newDataConf.AddRange(dataConf);
                }

                dataConf = newDataConf;
            }
            var eventResult = GetEventData(date.Ticks, endValue);
            if (eventResult.IsError)
            {
                return new Result<IExportDataEx, DALError>(eventResult.ErrorCode, eventResult.Message);
            }

            return new Result<IExportDataEx, DALError>(new ExportDataEx(channelConfData, data, dataConf, eventResult.Data, ChannelGroups));
        }




        /// <summary>
        /// Loads the data for one day, or for a partial day when endDate is given, filters out
        /// deleted channels that have no data for that day, and passes the result to the
        /// file-writing overload.
        /// </summary>
        private DALResult InnerSyncDataByDate(IEnumerable<IChannelConfData> channelConfData,
            DateTime date, ISdDataSyncConf conf, FileType fileType, long endDate = 0)
        {
            // Both durations are reset here, so they always describe the current day only.
            DbDataDuration = 0;
            ExportDataDuration = 0;
            var now = DateTime.Now;

            // A channel is kept when it is not marked for deletion, or when it was deleted after
            // this day ended. It is dropped when it is marked without a delete time, or when it
            // was deleted before this day began. A channel deleted during the day is kept only
            // when it has measurements in the day's range; a query error drops it.
            var haveDataChannels = channelConfData.Where(it =>
            {
                // Если канал не удален, то оставляем
                if (!it.MarkForDeletion) return true;
                // Если в канале нет данных об удалении, то не оставляем
                if (it.DeleteDateTime <= 0) return false;
                var deleteTicks = new DateTime(it.DeleteDateTime).Ticks;
                // Если канал был удален до наступления выбранного дня, то данных за этот день нет
                if (deleteTicks < date.Date.Ticks) return false;
                // Если канал удален после окончания выбранного дня, то данные выбранного дня гарантированно существуют
                if (deleteTicks >= date.Date.AddDays(1).Ticks) return true;
                // Если канал был удален в выбранные сутки, проверяем есть ли в них данные измерений
                var endValue = endDate > date.Ticks ? endDate : date.Date.AddDays(1).Ticks;

                // This per-channel measurement query goes to dataDbManager directly, outside
                // dataLock.
                var measurements = dataDbManager.GetAll(it.Number, date.Date.Ticks, endValue);
                if (measurements.IsError) return false;
                if (!measurements.Data.Any()) return false;

                return true;
            }).ToList();

            var exportDataResult = GetExportData(haveDataChannels, date, endDate);
            if (exportDataResult.IsError)
            {
                return new DALResult(exportDataResult.ErrorCode, exportDataResult.Message);
            }
            var exportData = exportDataResult.Data;
            // Measured before any file is written, so it covers only the database reads.
            DbDataDuration = (DateTime.Now - now).TotalSeconds;

            return InnerSyncDataByDate(date, conf, fileType, exportData);
        }


        /// <summary>
        /// Writes exportData for one day in the formats selected by fileType. In file-share mode
        /// the returned number is the total size in bytes of the files written; otherwise it is
        /// whatever the exporters report.
        /// </summary>
        private DALResult InnerSyncDataByDate(DateTime date, ISdDataSyncConf conf, FileType fileType, IExportDataEx exportData)
        {
            // Data is null only when the database had neither measurements nor events for the
            // range, so nothing is written and the result is 0.
            if (exportData.Data == null)
            {
                return new DALResult(0);
            }

            var now = DateTime.Now;

            int recordCount = 0;
            var dirPath = conf.Path;
            var file = SyncPath.GetFullName(dirPath, date);
            try
            {
                // FileType is treated as a set of bits; any type containing the excel bit produces
                // an xlsx file.
                if ((fileType & FileType.excel) == FileType.excel)
                {
                    // The Excel exporter receives the shared registratorInfo with DateTime set to
                    // this day's ticks.
                    registratorInfo.DateTime = date.Ticks;
                    var excelExporter = new ExcelExporterEx(registratorInfo);
                    if (isFileShareAccess)
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            var sdDbRecordsCount = excelExporter.Write(memoryStream, exportData, conf.ExcelExportConf);
                            if (sdDbRecordsCount.IsError) return sdDbRecordsCount;

                            var excelName = SyncPath.GetName(file, "xlsx");

                            // Saved with up to 7 attempts, see MemoryToFile; the file size read
                            // right after saving is added to the result.
                            MemoryToFile(memoryStream, excelName, FileType.excel);
                            recordCount += (int)new FileInfo(excelName).Length;
                        }
                    }
                    else
                    {
                        var sdDbRecordsCount = excelExporter.Write(file, exportData, conf.ExcelExportConf);

                        if (sdDbRecordsCount.IsError) return sdDbRecordsCount;
                        recordCount += sdDbRecordsCount.Data;
                    }
                }

                // The csv branch runs for csv, and for excel_csv when that value contains the csv
                // bit. It returns, so a zip is not produced in the same call.
                if ((fileType == FileType.excel_csv && (fileType & FileType.csv) == FileType.csv) || fileType == FileType.csv)
                {
                    var csvExporter = new DataCsvExporter();

                    if (isFileShareAccess)
                    {
                        // The writer owns the memory stream and closes it when disposed, which
                        // happens after the file has been saved. Encoding.UTF8 makes the writer
                        // start the stream with a UTF-8 byte order mark.
                        var memoryStream = new MemoryStream();
                        using (var writer = new StreamWriter(memoryStream, Encoding.UTF8))
                        {
                            var writeResult = csvExporter.WriteEx(writer, exportData, conf.CsvExportConf);
                            if (writeResult.IsError) return writeResult;

                            var csvName = SyncPath.GetName(file, "csv");
                            MemoryToFile(memoryStream, csvName, FileType.csv);
                            return new DALResult(recordCount + (int)new FileInfo(csvName).Length);
                        }
                    }
                    else
                    {
                        DALResult writeResult = csvExporter.WriteEx(file, exportData, conf.CsvExportConf);
                        if (writeResult.IsError) return writeResult;

                        recordCount += writeResult.Data;

                        return new DALResult(recordCount);
                    }
                }

                // The zip holds both measurement csv and event csv output, protected with the
                // password from conf.ZipExportConf.
                if ((fileType & FileType.zip_csv) == FileType.zip_csv)
                {
                    var csvExporter = new DataCsvExporter();
                    var eventCsvExporter = new EventCsvExporter();
                    registratorInfo.DateTime = date.Ticks;
                    var zipExporter = new ZipExporter(registratorInfo, "");

                    if (isFileShareAccess)
                    {
                        // Генерируем псевдо-уникальное имя
                        var tempFile = Path.Combine(dirPath, "temp_"+ random.Next(0, 250000000));
                        var zipResult = zipExporter.Export(csvExporter, eventCsvExporter, exportData, new ExportEvent(exportData.EventData), conf.ZipExportConf.Password, tempFile);
                        if (zipResult.IsError) return zipResult;

                        var csvName = SyncPath.GetName(file, "zip");
                        // The exporter's output is looked up under the temporary name with the zip
                        // extension.
                        tempFile = SyncPath.GetName(tempFile, "zip");

                        PlatformFileRename(tempFile, csvName);

                        return new DALResult(recordCount + (int)new FileInfo(csvName).Length);
                    }
                    else
                    {
                        DALResult zipResult = zipExporter.Export(csvExporter, eventCsvExporter, exportData, new ExportEvent(exportData.EventData), conf.ZipExportConf.Password, file);
                        if (zipResult.IsError) return zipResult;
                        recordCount += zipResult.Data;

                        return new DALResult(recordCount);
                    }
                }

                return new DALResult(recordCount);
            }
            finally
            {
                // Runs on every exit, including early error returns and exceptions from the retry
                // helpers.
                ExportDataDuration = (DateTime.Now - now).TotalSeconds;
            }
        }

        /// <summary>
        /// Moves a file by copying with overwrite and then deleting the source. An IOException is
        /// retried after 250 ms, up to 4 attempts, then rethrown as DataSyncException; other
        /// exceptions propagate at once. Example: three failures followed by a success take about
        /// 750 ms of waiting.
        /// </summary>
        private void PlatformFileRename(string from, string to)
        {
            var count = 0;
            var ready = false;
            while (!ready)
            {
                count++;
                try
                {
                    // If the copy succeeds but the delete fails, the next attempt copies again;
                    // the overwrite flag lets that repeated copy succeed.
                    File.Copy(from, to, true);
                    File.Delete(from);
                    ready = true;
                }
                catch (IOException ex)
                {
                    if (count >= 4)
                    {
                        throw new DataSyncException(ex.Message, ex);
                    }
                    Thread.Sleep(250);
                }
            }
        }
        /// <summary>
        /// Saves the memory stream to fileName with FileMode.Create, trying up to 7 times on
        /// IOException. There are 6 waits between attempts: 1000 ms each for csv, for about 6 s in
        /// total, and 250 ms each otherwise, for about 1.5 s.
        /// </summary>
        private void MemoryToFile(MemoryStream stream, string fileName, FileType fileType)
        {
            var count = 0;
            var ready = false;
            while (!ready)
            {
                count++;
                try
                {
                    stream.SaveFile(fileName, FileMode.Create);
                    ready = true;
                }
                catch (IOException ex)
                {
                    if (count >= 7)
                    {
                        throw new DataSyncException(ex.Message, ex);
                    }
                    Thread.Sleep(fileType == FileType.csv ? 1000 : 250);
                }
            }
        }

        /// <summary>
        /// Thrown by the two retry helpers once their attempts run out, with the last IOException
        /// as its inner exception. Sync turns it into SyncInError, while SyncByPeriod and
        /// ForcedSync let it reach their caller.
        /// </summary>
        class DataSyncException : ApplicationException
        {
            public DataSyncException() { }
            public DataSyncException(string message) : base(message) { }
            public DataSyncException(string message, Exception innerException) : base(message, innerException) { }
            protected DataSyncException(
                System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        }

        /// <summary>
        /// Writes today's file in the configured type using the given channel configuration.
        /// </summary>
        private DALResult InnerSyncCurrentData(IEnumerable<IChannelConfData> channelConfData, ISdDataSyncConf conf)
        {
            return InnerSyncDataByDate(channelConfData, DateTime.Today, conf, conf.FileType);
        }

        /// <summary>
        /// Rewrites days - 1 earlier days, oldest first, and then the given day itself. With days
        /// of 1 or less, only the given day is written, and no old-file cleanup is done.
        /// </summary>
        private DALResult InnerSyncDataByDays(int days, DateTime today, ISdDataSyncConf conf)
        {
            var channelConfData = GetChannelConfData();
            if (channelConfData.IsError)
            {
                return DALResult.ConvertErrorResult(channelConfData);
            }

            if (days <= 1)
            {
                return InnerSyncDataByDate(channelConfData.Data, today, conf, conf.FileType);
            }
            var recordCount = 0;

            var confData = channelConfData.Data;
            var dirPath = conf.Path;

            // Cleans each file type separately against today and Days; the remaining lists are not
            // used here.
            ListFilesByTypeAndRemoveOldFiles(conf, dirPath, today, FileType.zip_csv);
            ListFilesByTypeAndRemoveOldFiles(conf, dirPath, today, FileType.excel);
            ListFilesByTypeAndRemoveOldFiles(conf, dirPath, today, FileType.csv);

            // Синхронизируем остальные файлы
            for (int day = days - 1; day > 0; day--)
            {
                var toRead = conf.FileType;
                // If the day's .zip exists, only excel is written; else if .xlsx exists, only
                // zip_csv is written; otherwise the full type is written. A day that already has
                // both files still gets its xlsx rewritten.
                if (toRead == FileType.all || toRead == FileType.excel_zip)
                {
                    //Если в выгрузках всего остуствуют файлы экспорта
                    var file = SyncPath.GetFullName(dirPath, today.AddDays(-1 * day));
                    var isZipExist = PlatformFileExist(file + ".zip");
                    var isExcelFileExist = PlatformFileExist(file + ".xlsx");
                    var rewriteType = toRead;
                    if (isZipExist) rewriteType = FileType.excel;
                    else if (isExcelFileExist) rewriteType = FileType.zip_csv;

                    var result = InnerSyncDataByDate(confData, today.AddDays(-1 * day), conf, rewriteType);
                    if (result.IsError)
                    {
                        return result;
                    }

                    recordCount += result.Data;
                }
                else if (toRead == FileType.excel_csv)
                {
                    //Если в выгрузках всего остуствуют файлы экспорта
                    var file = SyncPath.GetFullName(dirPath, today.AddDays(-1 * day));
                    var isCsvFileExist = PlatformFileExist(file + ".csv");
                    var isExcelFileExist = PlatformFileExist(file + ".xlsx");
                    var rewriteType = toRead;
                    if (isCsvFileExist) rewriteType = FileType.excel;
                    else if (isExcelFileExist) rewriteType = FileType.csv;

                    var result = InnerSyncDataByDate(confData, today.AddDays(-1 * day), conf, rewriteType);
                    if (result.IsError)
                    {
                        return result;
                    }

                    recordCount += result.Data;
                }
                else
                {
                    // Корректная синхронизация всевозможных файлов экспорта
                    var result = InnerSyncDataByDate(confData, today.AddDays(-1 * day), conf, toRead);
                    if (result.IsError)
                    {
                        return result;
                    }
                    recordCount += result.Data;
                }
            }
            // Записываем все данные за сегодня
            var resultToday = InnerSyncDataByDate(confData, today, conf, conf.FileType);
            if (resultToday.IsError)
            {
                return resultToday;
            }

            recordCount += resultToday.Data;

            return new DALResult(recordCount);
        }

        /// <summary>
        /// Lists the stems for one file type, deletes those at least Days days old, and returns the
        /// rest. Dropping entries from index 0 relies on the list being sorted oldest first.
        /// </summary>
        private IList<string> ListFilesByTypeAndRemoveOldFiles(ISdDataSyncConf conf, string dirPath, DateTime date, FileType fileType)
        {
            var files = ListFilesByType(dirPath, fileType);

            // Удаляем старые файлы
            var filesRemoved = RemoveOldFilesByType(conf, files, dirPath, date, fileType);
            for (var i = 0; i < filesRemoved; i++)
            {
                files.RemoveAt(0);
            }

            return files;
        }

        /// <summary>
        /// Deletes the csv, zip and xlsx files of each stem that is at least Days days older than
        /// lastDate, counting one per stem. With today set to true, a stem younger than that is
        /// still deleted when it is at least Days days older than today. Example: Days = 7 and
        /// lastDate on the 20th delete a file from the 12th, since 8 &gt;= 7.
        /// </summary>
        private int RemoveOldFiles(ISdDataSyncConf conf, IEnumerable<string> files, string path, DateTime lastDate, bool today = false)
        {
            var count = 0;

            foreach (var file in files)
            {
                var days = conf?.Days ?? DataTimeConf.DAYS;

                // Each entry must be a stem in DateFormat; otherwise ParseExact throws and the
                // cleanup stops at that entry.
                var date = DateTime.ParseExact(file, DateFormat, null);

                if ((lastDate - date).Days < days)
                {
                    if (!today) continue;
                    if ((DateTime.Today - date).Days < days)
                    {
                        continue;
                    }
                }

                File.Delete(SyncPath.GetFullName(path, file, "csv"));
                File.Delete(SyncPath.GetFullName(path, file, "zip"));
                File.Delete(SyncPath.GetFullName(path, file, "xlsx"));

                count++;
            }

            return count;
        }

        /// <summary>
        /// Deletes only the extension for fileType on stems at least Days days before today; a type
        /// other than csv, zip_csv or excel deletes and counts nothing.
        /// </summary>
        private int RemoveOldFilesByType(ISdDataSyncConf conf, IEnumerable<string> files, string path, DateTime today, FileType fileType)
        {
            var count = 0;
            foreach (var file in files)
            {
                var num = conf?.Days ?? DataTimeConf.DAYS;

                var date = DateTime.ParseExact(file, DateFormat, null);

                if ((today - date).Days >= num)
                {
                    switch (fileType)
                    {
                        case FileType.csv:
                            File.Delete(SyncPath.GetFullName(path, file, "csv"));
                            count++;
                            break;
                        case FileType.zip_csv:
                            File.Delete(SyncPath.GetFullName(path, file, "zip"));
                            count++;
                            break;
                        case FileType.excel:
                            File.Delete(SyncPath.GetFullName(path, file, "xlsx"));
                            count++;
                            break;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Counts one per extension selected by the bits in fileType, whether or not the file
        /// existed. The path is joined with a forward slash rather than Path.Combine.
        /// </summary>
        private int RemoveFilesByType(string path, DateTime date, FileType fileType)
        {
            var count = 0;
            string filePath = path + "/" + date.ToFileDateString(true);
            if ((fileType & FileType.zip_csv) == FileType.zip_csv)
            {
                File.Delete(filePath + ".zip");
                count++;
            }
            if ((fileType & FileType.excel) == FileType.excel)
            {
                File.Delete(filePath + ".xlsx");
                count++;
            }
            if ((fileType & FileType.csv) == FileType.csv)
            {
                File.Delete(filePath + ".csv");
                count++;
            }
            return count;
        }

        /// <summary>
        /// Rejects an empty or whitespace path, which is stricter than the empty-only check in
        /// Sync; a null conf throws NullReferenceException when Path is read.
        /// </summary>
        public bool ChangeConf(ISdDataSyncConf conf)
        {
            if(string.IsNullOrWhiteSpace(conf.Path))
            {
                return false;
            }

            Conf = conf;
            return true;
        }

        #region Переопределение таймера

        /// <summary>
        /// Обработчик сробатывания таймера
        /// </summary>
        private void InnerHandleTimer()
        {
            // Ticks that arrive after StopTimer are dropped here.
            if (!IsTimerRunning)
            {
                return;
            }
            HandlerTimer();
        }

        /// <summary>
        /// Runs detached from the timer, so ticks can overlap. If a previous run is still in Sync,
        /// the new run gets an IN_PROGRESS result, and that result is reported to the listener.
        /// </summary>
        private async void HandlerTimer()
        {
            if (Conf == null || string.IsNullOrEmpty(Conf.Path))
            {
                listener?.OnResultByTimer(new DALResult(DALError.SyncInPathError, "Не корректный путь"));
                return;
            }

            listener?.OnStartByTimer();
            // Syncs Conf for today with no delay; the result, success or error, is always passed
            // to OnResultByTimer.
            var result = await Async(Conf);

            listener?.OnResultByTimer(result);
        }
        #endregion Переопределение таймера
    }
}
