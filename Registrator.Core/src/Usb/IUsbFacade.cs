using Jalmenex.Base;
using Registrator.Core.EventLog;
using Registrator.Core.Models;
using Registrator.DAL;
using Registrator.DAL.Sync;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Registrator.Core.Usb
{
    /// <summary>
    /// Handles USB drive detection, data import and export, and synchronisation with internal
    /// storage.
    /// </summary>
    public interface IUsbFacade
    {
        Result<UsbDevice> GetConnectedUsb();
        /// <summary>
        /// This overload identifies the drive by a `UsbDevice`. Other overloads use a UUID, and one
        /// of those syncs only between `beginTime` and `endTime`.
        /// </summary>
        Task<Result<bool>> SaveRemove(UsbDevice usb, bool forceSync);
        Task<Result<bool>> SaveRemove(string uuid, bool forceSync);
        Task<Result<bool>> SaveRemove(string uuid, DateTime beginTime, DateTime endTime);
        /// <summary>
        /// Imports one channel for one day, rounded to `precision`.
        /// </summary>
        Task<Result<List<ChannelData>, DALError>> ImportDataFromFile(IProgress<int> progress, DateTime date, int precision, int channelNumber, CancellationToken token);
        Task<Result<Dictionary<byte, HistoryData>, DALError>> ImportDataFromFile(IProgress<int> progress, DateTime date,int precision, int[] channelNumbers, CancellationToken token);
        Task<Result<Dictionary<byte, HistoryData>, DALError>> ImportDataFromFile(IProgress<int> progress, DateTime date, CancellationToken token);
        Task<Result<IList<EventModel>, DALError>> ImportEventsDataFromFile(IProgress<int> progress, DateTime date, CancellationToken token);
        Result<IEnumerable<IDayInfo>, DALError> DataFromUsb();

        #region Синзронизация
        /// <summary>
        /// True while synchronisation started by `StartSync` is running.
        /// </summary>
        bool IsSyncActive { get; }

        /// <summary>
        /// Запуск режима синхронизации с внешним устройством хранения.
        /// </summary>
        void StartSync();

        /// <summary>
        /// Запуск контроля синхронизации данных.
        /// </summary>
        void StartTimer();

        /// <summary>
        /// Остановка контроля синхронизации данных.
        /// </summary>
        void StopTimer();

        // завершение синхронизации
        void StopSync();

        //запуск групп каналов для синхронизации
        void StartGroupChannel();

        //останов групп каналов для синхронизации
        void StopGroupChannel();

        //изменение групп каналов для синхронизации
        void ChangeGroupChannel();

        //количество данных для синхронизации
        int GetGroupChannelCount();

        //повторная инициализация данных
        Task<Result<bool>> ReInit();

        // ожидание завершение синхронизации
        Task<DALResult> WaitSync();

        // принудительная синхронизация
        Task<DALResult> ForceSync();

        // удаление данных во внутреннем хранилище
        DALResult RemoveInternalData();

        // событие завершения синхронизации
        event EventHandler<Result<bool, SyncError>> OnSyncResult; // для принудительного вызова

        // событие по таймеру
        event EventHandler<Result<bool, SyncError>> OnSyncResultByTimer; // для обычного


        #endregion

        #region Состояние USB устройства

        /// <summary>
        /// USB подключен.
        /// </summary>
        event EventHandler<UsbChangedEventArgs> Attached;

        /// <summary>
        /// USB отключен.
        /// </summary>
        event EventHandler<UsbChangedEventArgs> Detached;

        /// <summary>
        /// USB изменен.
        /// </summary>
        event EventHandler<UsbChangedEventArgs> Changed;

        /// <summary>
        /// Ошибка монтирования USB.
        /// </summary>
        event EventHandler<AttachUsbError> AttachError;

        #endregion
        /// <summary>
        /// Sets the folder used for export.
        /// </summary>
        Task<DALResult> SetExportPath(string path);
        bool IsUsbAvailable { get; }
        string UsbPath { get; }

    }
}
