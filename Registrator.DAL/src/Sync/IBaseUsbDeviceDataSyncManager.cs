/*
 * Declares a manager that syncs registrator data into files under a path and reads those files
 * back. A sync can run once, as a Task, on a timer, or be forced with export data the caller
 * supplies, and runs report a DALResult. Its configuration is either the Conf property, which
 * ChangeConf and ChangeFileType alter, or an ISdDataSyncConf passed with the call. Get lists the
 * day files under a path as IDayInfo, and GetDataFromFile turns one of them into IImportDataEx.
 */
using Registrator.DAL.Exporter;
using Registrator.DAL.Importer;
using Registrator.DAL.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Registrator.DAL.Sync
{
    /// <summary>
    /// Интерфейс для реализации менеджера синхронизации с микроконтроллером.
    /// </summary>
    public interface IBaseUsbDeviceDataSyncManager
    {
        /// <summary>
        /// SetPath takes an output path and reports its outcome as a DALResult instead of a bool.
        /// </summary>
        string GetPath();
        DALResult SetPath(string outPath);
        #region Properties
        ISdDataSyncConf Conf { get; }
        string Path { get; }
        /// <summary>
        /// IsRunning, IsDataSyncRunning and IsAsyncRunning are separate properties, so a check on
        /// one of them does not cover the other two.
        /// </summary>
        bool IsRunning { get; }
        bool IsDataSyncRunning { get; }
        bool IsAsyncRunning { get; }
        /// <summary>
        /// Because this is an int, the size it can report is bounded by int.MaxValue,
        /// 2,147,483,647.
        /// </summary>
        int LastSyncFilesSize { get; }
        #endregion

        #region Methods

        /// <summary>
        /// delay and ticks both default to 0, and the Task completes with the DALResult of the run.
        /// </summary>
        Task<DALResult> Async(string path, int delay = 0, long ticks = 0);
        Task<DALResult> Async(ISdDataSyncConf conf, string path, int delay = 0, long ticks = 0);
        DALResult Sync(string path, long ticks = 0);
        DALResult Sync(ISdDataSyncConf conf, string path, long ticks = 0);
        DALResult FullSync(string path, long ticks = 0);
        DALResult FullSync(ISdDataSyncConf conf, string path, long ticks = 0);
        /// <summary>
        /// Unlike the other overloads, this FullSync is bounded by begin and end DateTime values
        /// instead of ticks.
        /// </summary>
        DALResult FullSync(ISdDataSyncConf conf, string path, DateTime beginDateTime, DateTime endDateTime);
        Task<DALResult> FullAsync(string path, int delay = 0, long ticks = 0);
        Task<DALResult> FullAsync(ISdDataSyncConf conf, string path, int delay = 0, long ticks = 0);
        /// <summary>
        /// ForcedSync takes IExportDataEx from the caller together with the configuration and the
        /// path.
        /// </summary>
        DALResult ForcedSync(ISdDataSyncConf conf, IExportDataEx data, string path, long ticks = 0);
        DALResult RemoveInnerFiles();


        #region Timer

        bool IsSyncActive { get; }
        bool IsTimerRunning { get; }
        /// <summary>
        /// Here StartSync returns a Task&lt;DALResult&gt;, whereas ISdDataSyncManager.StartSync is
        /// void.
        /// </summary>
        Task<DALResult> StartSync();
        void StartTimer(int interval = -1);
        void StartTimer(TimeSpan timeSpan);
        void SetTimerInterval(int interval);
        void SetTimerInterval(TimeSpan timeSpan);
        void StopTimer();
        void StopSync();

        #endregion Timer

        #region Configuration

        /// <summary>
        /// ChangeConf and ChangeFileType report only success as a bool, so they return no DALError
        /// detail.
        /// </summary>
        bool ChangeConf(ISdDataSyncConf conf);
        /// <summary>
        /// The composite FileType values equal bitwise ORs of the basic values: excel_csv 3 = 1|2,
        /// excel_zip 5 = 1|4, and all 7 = 1|2|4.
        /// </summary>
        bool ChangeFileType(FileType fileType);

        #endregion Configuration

        #region Get

        /// <summary>
        /// Each IDayInfo returned here can be passed to the GetDataFromFile overloads in place of a
        /// path and a date.
        /// </summary>
        Jalmenex.Base.Result<IEnumerable<IDayInfo>, DALError> Get(string path);
        /// <summary>
        /// Every GetDataFromFile variant takes either an IDayInfo or a path plus a date, and reads
        /// all channels, one channelNumber or an int[] of channels, with an IProgress&lt;int&gt;
        /// and a CancellationToken.
        /// </summary>
        Jalmenex.Base.Result<IImportDataEx, DALError> GetDataFromFile(IProgress<int> progress, IDayInfo dayInfo, ImportDataConf importDataConf, CancellationToken token);
        Jalmenex.Base.Result<IImportDataEx, DALError> GetDataFromFile(IProgress<int> progress, string path, DateTime date, ImportDataConf importDataConf, CancellationToken token);
        Jalmenex.Base.Result<IImportDataEx, DALError> GetDataFromFile(IProgress<int> progress, IDayInfo dayInfo, ImportDataConf importDataConf, int channelNumber, CancellationToken token);
        Jalmenex.Base.Result<IImportDataEx, DALError> GetDataFromFile(IProgress<int> progress, string path, DateTime date, ImportDataConf importDataConf, int channelNumber, CancellationToken token);
        Jalmenex.Base.Result<IImportDataEx, DALError> GetDataFromFile(IProgress<int> progress, IDayInfo dayInfo, ImportDataConf importDataConf, int[] channelNumber, CancellationToken token);
        Jalmenex.Base.Result<IImportDataEx, DALError> GetDataFromFile(IProgress<int> progress, string path, DateTime date, ImportDataConf importDataConf, int[] channelNumbers, CancellationToken token);
        /// <summary>
        /// Task-returning versions exist only for the IDayInfo forms, not for the path-and-date
        /// forms.
        /// </summary>
        Task<Jalmenex.Base.Result<IImportDataEx, DALError>> GetAsyncDataFromFile(IProgress<int> progress, IDayInfo dayInfo, ImportDataConf importDataConf, CancellationToken token);
        Task<Jalmenex.Base.Result<IImportDataEx, DALError>> GetAsyncDataFromFile(IProgress<int> progress, IDayInfo dayInfo, ImportDataConf importDataConf, int channelNumber, CancellationToken token);
        Task<Jalmenex.Base.Result<IImportDataEx, DALError>> GetAsyncDataFromFile(IProgress<int> progress, IDayInfo dayInfo, ImportDataConf importDataConf, int[] channelNumbers, CancellationToken token);

        #endregion

        Task<DALResult> WaitSync();
        /// <summary>
        /// Same signature as IFileDataSyncManager.CheckFiles.
        /// </summary>
        DALResult CheckFiles(string outPath, DateTime date, FileType fileType, long minSize);
        #endregion
    }
}
