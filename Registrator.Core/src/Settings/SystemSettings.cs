/*
 * Reads device identity once from a JSON system file at construction, fills an empty factory
 * number or IMEI with twelve zeros, and keeps those values read-only. The reset counter lives in a
 * separate plain-text file; it is loaded at construction and rewritten by SetResetCounter. Load
 * and parse failures fall back to defaults and are reported to App Center Crashes.
 */
using Newtonsoft.Json;
using Registrator.Core.Service;
using System;

namespace Registrator.Core.Settings
{
    public class SystemSettings : ISystemSettings
    {
        public string MacAddress { get; }
        public string FactoryNumber { get; }
        public string Imei { get; }
        public string InstallerVersion { get; }

        public int ResetCounter { get; private set; }

        private string settings_fileName { get; }
        private string resetCountFileName { get; }

        private IFileService _fileService;


        /// <param name="systemFileName">Название файла с системной информацией, лежающий в ресурсе</param>
        public SystemSettings(IFileService fileService, string systemFileName, string resetCounterFileName)
        {
            // The files must differ because SetResetCounter overwrites the counter file with a
            // bare number, which would replace the system JSON.
            if (systemFileName == resetCounterFileName)
                throw new Exception("System file name and reset counter file name are the same!");

            _fileService = fileService;
            settings_fileName = systemFileName;
            this.resetCountFileName = resetCounterFileName;

            var model = this.Load();

            // Prepare must run before the properties are copied, so a missing FactoryNumber or
            // Imei never reaches them.
            Prepare(model);

            MacAddress = model.MacAddress;
            FactoryNumber = model.FactoryNumber;
            Imei = model.Imei;
            InstallerVersion = model.InstallerVersion;

            ResetCounter = LoadResetCount();
        }

        private SystemSettingsModel Load()
        {
            try
            {
                return JsonConvert.DeserializeObject<SystemSettingsModel>(_fileService.Load(settings_fileName));
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return SystemSettingsModel.Default;
            }
        }

        /// <summary> Под дефолтные значения </summary>
        private void Prepare(SystemSettingsModel model)
        {
            // Null and empty both count as missing; MacAddress and InstallerVersion are left as
            // read.
            if (string.IsNullOrEmpty(model.FactoryNumber))
            {
                model.FactoryNumber = "000000000000";
            }
            if (string.IsNullOrEmpty(model.Imei))
            {
                model.Imei = "000000000000";
            }
        }

        /// <summary> Возвращает номер сброса нстроек </summary>
        /// <returns> Возвращает количество сбросов настроек </returns>
        private int LoadResetCount()
        {
            try
            {
                // A missing file or non-numeric content gives 0; e.g. content "3" gives 3.
                return int.Parse(_fileService.Load(resetCountFileName));
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return 0;
            }
        }

        /// <summary> Устанавливает количество сбросов настроек </summary>
        public void SetResetCounter(int count)
        {
            try
            {
                // ResetCounter changes only after the file was saved; on failure it keeps its old
                // value.
                _fileService.Save(resetCountFileName, count.ToString());
                ResetCounter = count;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
    }
}
