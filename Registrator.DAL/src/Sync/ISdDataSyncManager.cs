/*
 * Declares a sync manager driven by an ISdDataSyncConf. IsSync asks whether a path or
 * configuration is already synced and returns Result<bool, DALError>. Sync, Async, ForcedSync and
 * SyncByPeriod run a sync and report a DALResult. A timer can repeat runs, channel groups can be
 * started and stopped, and a period can be stored through SetPeriod.
 */
using Jalmenex.Base;
using Registrator.DAL.Exporter;
using Registrator.DAL.Models;
using System;
using System.Threading.Tasks;

namespace Registrator.DAL.Sync
{
    /// <summary>
    /// Интерфейс для реализации менеджера синхронизации с сервером.
    /// </summary>
    public interface ISdDataSyncManager
    {
        #region Properties
        ISdDataSyncConf Conf { get; }
        bool IsRunning { get; }
        bool IsAsyncRunning { get; }
        #endregion

        #region Methods

        Result<bool, DALError> IsSync(string path, long ticks = 0);
        Result<bool, DALError> IsSync(ISdDataSyncConf conf, long ticks = 0);
        DALResult Sync(string path, long ticks = 0);
        DALResult Sync(ISdDataSyncConf conf, long ticks = 0);
        Task<DALResult> Async(string path, int delay = 0, long ticks = 0);
        Task<DALResult> Async(ISdDataSyncConf conf, int delay = 0, long ticks = 0);

        #region Timer

        bool IsSyncActive { get; }
        bool IsTimerRunning { get; }
        void StartSync();
        void StartTimer(int interval = -1);
        void SetTimerInterval(int interval);
        void SetTimerInterval(TimeSpan timeSpan);
        void StopTimer();
        void StopSync();

        #endregion

        DALResult ForcedSync(ISdDataSyncConf conf, IExportDataEx data, long ticks = 0);

        DALResult Clear();

        #region Channel Group

        IChannelGroups ChannelGroups { get; }
        void StartGroupChannel(IChannelGroups groups);
        void StopGroupChannel();

        #endregion

        #region period

        /// <summary>
        /// The period ends are exposed as long values, while SetPeriod and SyncByPeriod take
        /// DateTime values.
        /// </summary>
        long BeginDateTime { get; }
        long EndDateTime { get; }
        void SetPeriod(DateTime beginDateTime, DateTime endDateTime);
        DALResult SyncByPeriod(ISdDataSyncConf conf, DateTime beginDateTime, DateTime endDateTime);

        #endregion
        #endregion
    }
}
