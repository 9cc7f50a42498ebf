/*
 * Turns a password-protected settings zip back into configuration data and user templates. Read
 * unzips every entry through ZipImporter, deserializes the config entry as JSON and requires its
 * channel, device and relay sections. Every other entry becomes a template with its name and
 * content. Any exception thrown on the way becomes a SettingReadError carrying the exception
 * message, so callers get a Result either way.
 */
using Jalmenex.Base;
using Newtonsoft.Json;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Exporter;
using Registrator.DAL.Sync;
using System;
using System.Linq;

namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Reads the password-protected settings archive written by SettingsExporter: the entry
    /// "config.json" is the device configuration, every other entry is a user template.
    /// </summary>
    public class SettingsImporter : ISettingsImporter
    {
        public Result<ISettingsData, DALError> Read(string path, string password)
        {
            try
            {
                // A wrong password fails here, as a zip read error.
                var files = new ZipImporter().ReadFileData(path, password);
                // The zip reader's code and message are passed on unchanged.
                if (files.IsError)
                    return new Result<ISettingsData, DALError>(files.ErrorCode, files.Message);

                // Entry names are compared exactly; if several match, the first one is used.
                var conf = files.Data.FirstOrDefault(it => it.Name == SettingsExporter.ConfName);
                if (conf == null)
                    return new Result<ISettingsData, DALError>(DALError.SettingReadError, ErrorCode.NO_DATA_ERROR_MSG);

                var innerConf = JsonConvert.DeserializeObject<InnerConfData>(conf.Content);
                // A null from deserialization, for example of empty content, is reported as
                // missing channel data because that check comes first.
                if (innerConf?.ChannelConf == null)
                    return new Result<ISettingsData, DALError>(DALError.SettingReadIncorrectChannelDataError, ErrorCode.NO_CHANNEL_DATA_ERROR_MSG);
                if (innerConf.DeviceConf == null)
                    return new Result<ISettingsData, DALError>(DALError.SettingReadIncorrectDeviceDataError, ErrorCode.NO_DEVICE_DATA_ERROR_MSG);
                if (innerConf.RelayConf == null)
                    return new Result<ISettingsData, DALError>(DALError.SettingReadIncorrectRelayDataError, ErrorCode.NO_RELAY_DATA_ERROR_MSG);

                // Templates keep archive order; an archive holding only the config gives an empty
                // list.
                var templates = files.Data
                    .Where(it => it.Name != SettingsExporter.ConfName)
                    .Select(it => (IUserTemplateData)new UserTemplateData(it.Name, it.Content))
                    .ToList();

                var confData = new ConfData(innerConf.ChannelConf, innerConf.DeviceConf, innerConf.RelayConf);
                return new Result<ISettingsData, DALError>(new SettingsData(confData, templates));
            }
            catch (Exception e)
            {
                return new Result<ISettingsData, DALError>(DALError.SettingReadError, e.Message);
            }
        }
    }
}
