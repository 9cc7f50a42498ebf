using Registrator.DAL;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Models;
using Registrator.DAL.Sync;
using System.Threading.Tasks;
using UsbFlash.Android;
using System;
using Jalmenex.Base;
using System.Threading;
using Registrator.DAL.Importer;
using System.IO;
using System.Collections.Generic;

namespace Registrator.Export
{
    /// <summary>
    /// Интерфейс контроллера для усб устройства и вьюмоделей
    /// </summary>
    public interface IUsbDeviceController : UsbFlash.Android.IUsbDeviceController
    {
        /// <summary>
        /// USB data of the currently connected drive; consumers should expect it to change when the
        /// drive is replaced or removed.
        /// </summary>
        IUsbData ActiveUsbData { get; }
        /// <summary>
        /// Sync configuration currently in effect; ChangeConf and the ManualFullAsync overload
        /// taking a config are the ways to replace it.
        /// </summary>
        ISdDataSyncConf Conf { get; }
        /// <summary>
        /// Reports whether a sync pass is executing now, as distinct from IsSyncActive, which
        /// reports whether syncing is enabled.
        /// </summary>
        bool IsSyncRunning { get; }
        /// <summary>
        /// Total size of the files copied in the most recent sync pass, so it describes only the
        /// last run, not a running total.
        /// </summary>
        int LastSyncFilesSize { get; }

        /// <summary>
        /// Ручная полная синхронизация УСБ
        /// </summary>
        /// <returns></returns>
        Task<DALResult> ManualFullAsync(int delay = 0, int ticks = 0);
        
        /// <summary>
        /// Ручная полная синхронизация УСБ  с определенным конфигом
        /// </summary>
        /// <param name="conf"></param>
        /// <param name="delay"></param>
        /// <param name="ticks"></param>
        /// <returns></returns>
        Task<DALResult> ManualFullAsync(ISdDataSyncConf conf, int delay = 0, int ticks = 0);

        /// <summary>
        /// Полная синхронизация по диапазону дат
        /// </summary>
        /// <param name="beginDateTime"></param>
        /// <param name="endDateTime"></param>
        Task<DALResult> FullSync(ISdDataSyncConf conf, DateTime beginDateTime, DateTime endDateTime);

        /// <summary>
        /// Удалить файлы из ВНутренней памяти
        /// </summary>
        DALResult RemoveInnerFiles();
        /// <summary>
        /// Returns false when the new configuration is not applied, so callers should check the
        /// result rather than assume the switch happened.
        /// </summary>
        bool ChangeConf(ISdDataSyncConf conf);
        /// <summary>
        /// Returns false when the file type is not changed; the chosen type decides which stored
        /// files a sync copies to the drive.
        /// </summary>
        bool ChangeFileType(FileType fileType);

        /// <summary>
        /// Whether syncing is switched on; it can stay true between passes, while IsSyncRunning is
        /// true only during a pass.
        /// </summary>
        bool IsSyncActive { get; }
        /// <summary>
        /// Whether the periodic timer that starts syncs is currently scheduled.
        /// </summary>
        bool IsTimerRunning { get; }

        /// <summary>
        /// Запуск или возобновление синхронизации
        /// </summary>
        void StartSync();

        /// <summary>
        /// Запуск таймера
        /// </summary>
        void StartTimer();

        /// <summary>
        /// Задать интервал и запустить таймер
        /// </summary>
        /// <param name="timeSpan"></param>
        void StartTimer(TimeSpan timeSpan);

        /// <summary>
        /// Задать интервал
        /// </summary>
        /// <param name="timeSpan"></param>
        void SetTimerInterval(TimeSpan timeSpan);

        /// <summary>
        /// Остановить таймер
        /// </summary>
        void StopTimer();

        /// <summary>
        /// Остановка синхронизации
        /// </summary>
        void StopSync();

        /// <summary>
        /// Задать интервал между считываниями системы (минимум 2сек)
        /// </summary>
        /// <param name="timeSpan"></param>
        void SetExtractInterval(TimeSpan timeSpan);

        /// <summary>
        /// Загружаемые по заданному правилу каналы
        /// </summary>
        IChannelGroups ChannelGroups { get; }

        /// <summary>
        /// Запуск формирования выгружаемых каналов
        /// </summary>
        /// <param name="groups"></param>
        void StartGroupChannel(IChannelGroups groups);

        /// <summary>
        /// Остановка формирования выгружаемых каналов
        /// </summary>
        void StopGroupChannel();

        /// <summary>
        /// Чтение информации по данным из файловой системы Usb
        /// </summary>
        /// <returns></returns>
        Result<IEnumerable<IDayInfo>, DALError> GetDataFromUsb();

        /// <summary>
        /// Получение данных из файла средствами устройства
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="dayInfo"></param>
        /// <param name="importDataConf"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<Result<IImportDataEx, DALError>> GetDataFromFile(IProgress<int> progress,
            IDayInfo dayInfo,
            CancellationToken token,
            ImportDataConf importDataConf = null);

        /// <summary>
        /// Получение данных из файла средствами устройства
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="date"></param>
        /// <param name="importDataConf"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<Result<IImportDataEx, DALError>> GetDataFromFile(IProgress<int> progress,
            DateTime date,
            CancellationToken token,
            ImportDataConf importDataConf = null);

        /// <summary>
        /// Получение данных из файла средствами устройства
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="dayInfo"></param>
        /// <param name="channelNumber"></param>
        /// <param name="token"></param>
        /// <param name="importDataConf"></param>
        /// <returns></returns>
        Task<Result<IImportDataEx, DALError>> GetDataFromFile(IProgress<int> progress,
            IDayInfo dayInfo,
            int channelNumber,
            CancellationToken token,
            ImportDataConf importDataConf = null);

        /// <summary>
        /// Получение данных из файла средствами устройства
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="date"></param>
        /// <param name="channelNumber"></param>
        /// <param name="token"></param>
        /// <param name="importDataConf"></param>
        /// <returns></returns>
        Task<Result<IImportDataEx, DALError>> GetDataFromFile(IProgress<int> progress,
            DateTime date,
            int channelNumber,
            CancellationToken token,
            ImportDataConf importDataConf = null);

        /// <summary>
        /// Reads several channels of one stored day in one call; the progress reporter receives
        /// integer progress values and the token cancels the read.
        /// </summary>
        Task<Result<IImportDataEx, DALError>> GetDataFromFile(IProgress<int> progress,
            IDayInfo dayInfo,
            int[] channelNumbers,
            CancellationToken token,
            ImportDataConf importDataConf = null);

        /// <summary>
        /// Same as the overload above, but the day is picked by date instead of by an IDayInfo
        /// obtained from GetDataFromUsb.
        /// </summary>
        Task<Result<IImportDataEx, DALError>> GetDataFromFile(IProgress<int> progress,
            DateTime date,
            int[] channelNumbers,
            CancellationToken token,
            ImportDataConf importDataConf = null);

        /// <summary>
        /// Запустить перемещение файлов в Usb
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="afterDelay"></param>
        /// <param name="forceSync">можно использовать для домашнего экрана, если грузим файлы на Usb в связи с запуском приложения, при обычном перемещении в Usb forceSync должен быть false</param>
        /// <returns></returns>
        Task<Result<bool>> Extract(string uuid, int afterDelay, bool forceSync);

        /// <summary>
        /// Запустить перемещение файлов в Usb по дате
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="afterDelay"></param>
        /// <returns></returns>
        Task<Result<bool>> Extract(string uuid, DateTime beginDateTime, DateTime endDateTime, int afterDelay);

        /// <summary>
        /// Сохранить конфигурационный файл
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        Task<DALResult> SaveConfig(byte[] bytes, string fileName);

        /// <summary>
        /// Сохранить конфигурационный файл
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        Task<DALResult> SaveConfig(Stream stream, string fileName);

        /// <summary>
        /// Загрузить конфигурационный файл
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        Task<Result<byte[], DALError>> LoadConfig(string fileName);

        /// <summary>
        /// Загрузить файл настроек
        /// </summary>
        /// <param name="path"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        Task<Result<ISettingsData, DALError>> LoadSettings(string path, string password);

        /// <summary>
        /// Сохранить настройки
        /// </summary>
        /// <param name="data"></param>
        /// <param name="path"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        Task<DALResult> SaveSettings(ISettingsData data, string path, string password);
        /// <summary>
        /// Saves user templates to a settings file at the given path, protected by the given
        /// password, the same way ISettingsData is saved.
        /// </summary>
        Task<DALResult> SaveSettings(IEnumerable<IUserTemplateData> userTemplateData, string path, string password);

        /// <summary>
        /// Ожидание конца синхронизации
        /// </summary>
        /// <returns></returns>
        Task<DALResult> WaitSync();
        /// <summary>
        /// Sets the output path used for exported files and reports through the result whether the
        /// path was accepted.
        /// </summary>
        DALResult SetPath(string outPath);
    }

    /// <summary>
    /// Вспомогательный класс внутренних кодов
    /// </summary>
    public static class SyncErrorCode
    {
        /// <summary>
        /// Не найдено усб устройства
        /// </summary>
        public const int USB_DEFINE_ERROR = 201;
        /// <summary>
        /// Returned when the drive is found but data syncing cannot be initialised, unlike
        /// USB_DEFINE_ERROR, which means no drive is present.
        /// </summary>
        public const int USB_SYNC_DATA_ERROR = 202;
        /// <summary>
        /// User-facing message paired with USB_SYNC_DATA_ERROR; the code and its text have to be
        /// changed together.
        /// </summary>
        public const string USB_SYNC_DATA_ERROR_MSG = "Ошибка инициализации синхронизации данных";
        /// <summary>
        /// User-facing message paired with USB_DEFINE_ERROR, meaning no flash drive is attached.
        /// </summary>
        public const string USB_DEFINE_ERROR_MSG = "Отсутствует флеш-накопитель";

    }

}
