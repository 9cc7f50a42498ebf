using Jalmenex.Base;
using Registrator.Core.Usb;
using Registrator.DAL;
using Registrator.DAL.Sync;
using System.Threading.Tasks;

namespace Registrator.Core.Settings {
    /// <summary>
    /// Every setter saves immediately by default. Pass `save=false` to change several values and
    /// save once.
    /// </summary>
    public interface ISettingsFacade {
        /// <summary>
        /// Получить имя регистратора.
        /// </summary>
        string DeviceName { get; }

        /// <summary>
        /// Установить имя регистратора.
        /// </summary>
        void SetDeviceName(string name, bool save = true);

        /// <summary>
        /// Получить период опроса.
        /// </summary>
        int RequestPeriod { get; }

        /// <summary>
        /// Установить период опроса в секундах.
        /// </summary>
        void SetRequestPeriod(int seconds, bool save = true);
               
        /// <summary>
        /// Получить формат файлов экспорта.
        /// </summary>
        ExportFileFormat ExportFileFormat { get; }

        /// <summary>
        /// Установить формат файлов экспорта.
        /// </summary>
        void SetExportFileFormat(ExportFileFormat format, bool save = true);

        /// <summary>
        /// Получить Расширенный формат экспорта.
        /// </summary>
        bool ExportChannelGroupsEnabled { get; }

        /// <summary>
        /// Установить Расширенный формат экспорта.
        /// </summary>
        void SetExportChannelGroupsEnabled(bool exportChannelGroupsEnabled, bool save = true);

        /// <summary>
        /// Включена функция архивирования.
        /// </summary>
        bool Archiving { get; }

        /// <summary>
        /// Установить архивирование.
        /// </summary>
        void SetArchiving(bool archiving, bool save = true);

        /// <summary>
        /// Установить настройки по умолчанию.
        /// </summary>
        void SetDefault();


        /// <summary>
        /// Существует ли указанный файл с настройками.
        /// </summary>
        Result<bool> IsExist(string fileName);

        /// <summary>
        /// Экспортировать текущие настройки.
        /// </summary>
        DALResult Export(string fileName, string password);

        /// <summary>
        /// Получить список всех файлов конфигураций из указанной директории.
        /// </summary>
        Result<string[], DALError> GetConfigFiles(string path);

        /// <summary>
        /// Импортировать из файла.
        /// </summary>
        Result<ISettingsData, DALError> Import(string fileName, string password);

        /// <summary>
        /// Изменить фаил для экспорта событий и сессий.
        /// </summary>
        Task<DALResult> ChangeExportPath(IUsbFacade usbFacade);

        /// <summary>
        /// Получить текущий фаил экспорта.
        /// </summary>
        string GetExportPath();
    }
}
