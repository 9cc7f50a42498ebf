/*
 * Keeps the user settings in one RegistratorSettings object, loaded from config.json when
 * constructed and mutated in place by the setters. Each setter persists the whole object by
 * default, and a successful save notifies the listener registered through InitChange. The same
 * facade moves user device templates in and out of settings files through the sync manager and the
 * template facade, and builds the export folder name from the factory number and reset counter
 * held by system settings.
 */
using Newtonsoft.Json;
using Jalmenex.Base;
using Registrator.Core.Service;
using Registrator.Core.Templates;
using Registrator.Core.Usb;
using Registrator.DAL;
using Registrator.DAL.Sync;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Registrator.Core.Settings
{
    public class SettingsFacade : ISettingsFacade
    {
        /// <summary>
        /// These read through to Settings, so they reflect every setter and SetDefault immediately,
        /// even when saving was skipped or failed.
        /// </summary>
        public string DeviceName => Settings.Name;
        public int RequestPeriod => Settings.RequestTime;
        public ExportFileFormat ExportFileFormat => Settings.ExportFileFormat;
        public bool ExportChannelGroupsEnabled => Settings.ExportChannelGroupsEnabled;
        public bool Archiving => Settings.Archiving;

        public RegistratorSettings Settings { get; }

        /// <summary>
        /// Methods below that take a fileName parameter shadow this field and never touch
        /// config.json.
        /// </summary>
        private string fileName = "config.json";

        private IFileService _fileService;
        private ISettingsSyncManager _settingsSyncManager;
        private ITemplateManagmentFacade _templatesFacade;
        private Action<SettingsFacade> _settingsChanged;
        private Action<bool> _settingsArchivingChanged;
        private ISystemSettings _systemSettings;

        public SettingsFacade(ISettingsSyncManager settingsSyncManager, IFileService fileService, ITemplateManagmentFacade templatesFacade, ISystemSettings systemSettings)
        {
            _settingsSyncManager = settingsSyncManager;
            _fileService = fileService;
            _templatesFacade = templatesFacade;
            _systemSettings = systemSettings;

            Settings = LoadSettings();
        }

        /// <summary>
        /// Call before SetArchiving with save left true: that method invokes the archiving callback
        /// without a null check, while the general callback is optional.
        /// </summary>
        public void InitChange(Action<SettingsFacade> settingsChanged, Action<bool> settingsArchivingChanged)
        {
            _settingsChanged = settingsChanged;
            _settingsArchivingChanged = settingsArchivingChanged;
        }

        /// <summary>
        /// With save false the change lives only in memory until a later save writes the whole
        /// object.
        /// </summary>
        public void SetDeviceName(string name, bool save = true)
        {
            Settings.Name = name;
            if (save)
            {
                SaveSettings();
            }
        }

        public void SetExportFileFormat(ExportFileFormat format, bool save = true)
        {
            Settings.ExportFileFormat = format;
            if (save)
            {
                SaveSettings();
            }
        }

        public void SetRequestPeriod(int seconds, bool save = true)
        {
            Settings.RequestTime = seconds;
            if (save)
            {
                SaveSettings();
            }
        }

        public void SetExportChannelGroupsEnabled(bool exportChannelGroupsEnabled, bool save = true)
        {
            Settings.ExportChannelGroupsEnabled = exportChannelGroupsEnabled;
            if (save)
            {
                SaveSettings();
            }
        }

        /// <summary> Установка записи </summary>
        public void SetArchiving(bool archiving, bool save = true)
        {
            Settings.Archiving = archiving;
            // The value changes in memory even if saving fails; the archiving callback runs only
            // after a successful save, and not at all when save is false.
            if (save && SaveSettings())
            {
                _settingsArchivingChanged(Settings.Archiving);
            }
        }

        /// <summary>
        /// Copies default values into the existing Settings object rather than replacing it,
        /// because Settings is get-only; the save result is not checked and the archiving callback
        /// is not raised.
        /// </summary>
        public void SetDefault()
        {
            var settings = RegistratorSettings.LoadDefault();
            Settings.Name = settings.Name;
            Settings.RequestTime = settings.RequestTime;
            Settings.ExportFileFormat = settings.ExportFileFormat;
            Settings.ExportChannelGroupsEnabled = settings.ExportChannelGroupsEnabled;
            Settings.Archiving = settings.Archiving;

            SaveSettings();
        }

        /// <summary> Сохраняет все настройки в файле </summary>
        private bool SaveSettings()
        {
            // Any failure is reported to App Center Crashes and turned into false; the change
            // callback then does not run.
            try
            {
                _fileService.Save(fileName, JsonConvert.SerializeObject(Settings));
                _settingsChanged?.Invoke(this);
                return true;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }

        /// <summary> Загружает настройки из файла </summary>
        private RegistratorSettings LoadSettings()
        {
            try
            {
                // An empty or "null" document deserializes to null and falls back to defaults, as
                // does any load or parse exception; defaults are not written back here.
                return JsonConvert.DeserializeObject<RegistratorSettings>(_fileService.Load(fileName)) ?? RegistratorSettings.LoadDefault();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return RegistratorSettings.LoadDefault();
            }
        }

        public Result<bool> IsExist(string fileName) => _settingsSyncManager.IsExist(fileName);

        public Registrator.DAL.DALResult Export(string fileName, string password)
        {
            // A failed template read passes its error code straight back; a serialization failure
            // below is reported and returned as code 1.
            var getResult = _templatesFacade.GetAllDevicesTemplates();
            if (getResult.IsError)
                return new DALResult(getResult.ErrorCode);

            IList<IUserTemplateData> userTemplates;
            try
            {
                // Each template becomes an entry named by its full code, with indented JSON as
                // content.
                userTemplates = getResult.Data
                   .Select(x => new UserTemplateData(x.Code.FullCode, JsonConvert.SerializeObject(x.Template, Formatting.Indented)))
                   .ToList<IUserTemplateData>();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return new DALResult(1);
            }

            return _settingsSyncManager.Write(userTemplates, fileName, password);
        }

        public Result<string[], DALError> GetConfigFiles(string path) => _settingsSyncManager.GetConfigFiles(path);

        public Result<ISettingsData, DALError> Import(string fileName, string password)
        {
            // The read result is returned as is; templates are imported only on success and only
            // when at least one exists, and a bad entry throws out of this method.
            var readResult = _settingsSyncManager.Read(fileName, password);
            var userTemplates = new List<(TemplateCode Code, Models.TemplateModels.Template TemplateModel)>();
            if (!readResult.IsError)
            {
                foreach (var sdata in readResult.Data.UserTemplateData)
                {
                    var model = JsonConvert.DeserializeObject<Models.TemplateModels.Template>(sdata.Content);
                    userTemplates.Add((TemplateCode.Parse(sdata.Name), model));
                }

                if (userTemplates.Any())
                {
                    _templatesFacade.ImportDevicesTemplates(userTemplates);
                }
            }
            return readResult;
        }

        /// <summary> Изменить имя, в папке под которым выгружаются файлы </summary>
        public Task<DALResult> ChangeExportPath(IUsbFacade usbFacade)
        {
            // The counter is incremented and persisted before the name is built; e.g. factory
            // number 000000000000 and counter 2 give Registrator_000000000000_3.
            int current_res_count = _systemSettings.ResetCounter + 1;
            _systemSettings.SetResetCounter(current_res_count);

            string dir = $"Registrator_{_systemSettings.FactoryNumber}_{current_res_count}";
            return usbFacade.SetExportPath(dir);
        }

        public string GetExportPath()
        {
            // Builds the same name from the current counter without changing it, so it matches the
            // last ChangeExportPath.
            int current_res_count = _systemSettings.ResetCounter;
            return $"Registrator_{_systemSettings.FactoryNumber}_{current_res_count}";
        }
    }
}
