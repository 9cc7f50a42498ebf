using Jalmenex.Base;
using Registrator.Core.Communication;
using Registrator.Core.EventLog;
using Registrator.Core.Settings;
using Registrator.Core.Usb;
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using DALMELIO.Updater;

namespace Registrator.Core.Manager
{
    /// <summary>
    /// This interface checks for updates on the server or a USB drive, downloads them and installs
    /// them.
    /// </summary>
    public interface IUpdateManager
    {

        /// <summary>
        /// Версия собрки
        /// </summary>
        int BuildVersion { get; }

        /// <summary>
        /// Список версий обновлений на сервере
        /// </summary>
        ServerUrl[] ServerList { get; }

        /// <summary>
        /// Последний работоспособный адрес обновлений
        /// </summary>
        string LastValidUrl { get; }

        /// <summary>
        /// На сервере есть новая версия
        /// </summary>
        bool IsNewVersion { get; }

        (bool isAvailable, IUpdateInfo info) VersionOnServer { get; }

        (bool isAvailable, IUpdateInfo info) VersionOnUsb { get; }

        /// <summary>
        /// Событие: появилась новая версия
        /// </summary>
        event EventHandler<IUpdateInfo> NewVersion;

        /// <summary>
        /// Событие: потеряна версия (например при отключении флешки)
        /// </summary>
        event EventHandler<IUpdateInfo> LostVersion;

        /// <summary>
        /// Выполнение проверки обновления на сервере
        /// </summary>
        /// <param name="checkLocal">Искать обновление локально. В случае флешки метод вернет
        /// UpdateInfo.OK - когда обновление найдено
        /// NotAvailable - на если обновления нет
        /// null - если обновления нет, то возвращает null</param>
        Task<Result<IUpdateInfo, UpdateInfoError>> CheckNewVersion(bool checkLocal = false);

        /// <summary>
        /// Проверка - новая версия уже скачана?
        /// </summary>
        Task<Result<IUpdateInfo, UpdateInfoError>> IsDownloaded();

        /// <summary>
        /// Проверка - новая версия уже скачана?
        /// </summary>
        bool IsDownloaded(IUpdateInfo info);

        /// <summary>
        /// Проверка - данные новой версии лежат на флешке?
        /// </summary>
        bool IsDownloadedFromUsb(IUpdateInfo info);

        /// <summary>
        /// Асинхронно - проверка, новая версия уже скачана?
        /// (Асинхронность необходима, когда вычислить кэш не получилось - нужно скачать
        /// новые листы с сервера и затем уже обработать их)
        /// </summary>
        Task<bool> IsDownloadedAsync(IUpdateInfo info);

        /// <summary>
        /// Выполнить загрузку обновления
        /// </summary>
        /// <param name="progress">Сюда класс обновления будет посылать прогресс скачивания (проценты)</param>
        /// <param name="token">Токен отмены операции</param>
        /// <param name="send">Сюда класс обновления будет посылать в случае ошибки - код ошибки и код сервера</param>
        Task<Result<IUpdateInfo, DownloadUpdateError>> Download(IProgress<int> progress, CancellationToken token, Action<int,int> send);
        /// <summary>
        /// This is the USB counterpart of `Download`. It has the same progress, cancellation and
        /// error-callback contract.
        /// </summary>
        Task<Result<IUpdateInfo, DownloadUpdateError>> DownloadFromUsb(IProgress<int> progress, CancellationToken token, Action<int, int> send);

        /// <summary>
        /// Выполняем процедуру установки новой версии
        /// </summary>
        Result<bool> Install(IUpdateInfo info);

        /// <summary>
        /// Проверка - таймер запущен?
        /// </summary>
        bool IsTimerRunning { get; }

        /// <summary>
        /// Запустить таймер
        /// </summary>
        void StartTimer(int interval = -1);
        /// <summary>
        /// This overload takes the interval as an `int`. The other overload takes a `TimeSpan`.
        /// </summary>
        void SetTimerInterval(int interval);
        void SetTimerInterval(TimeSpan timeSpan);
        /// <summary>
        /// Stops the periodic update check. `IsTimerRunning` then reports false.
        /// </summary>
        void StopTimer();
    }
}
