/*
 * Saves settings as a zip archive at the given path. The configuration is serialized with
 * Newtonsoft.Json as config.json, and the user template files are added next to it. ZipExporter
 * then writes the archive with the given password. Any exception becomes SettingWriteError.
 */
using Registrator.DAL.Models;
using Registrator.DAL.Sync;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Registrator.DAL.Exporter
{
    public class SettingsExporter : ISettingsExporter
    {
        internal const string ConfName = "config.json";
        /// <summary>
        /// Whether config.json is written with indentation.
        /// </summary>
        public bool Indented { get; }

        public SettingsExporter(bool indented = false)
        {
            Indented = indented;
        }

        public DALResult Write(ISettingsData data, string path, string password)
        {
            try
            {
                // The parent directory is created first; a bare file name has an empty directory
                // part and skips this step.
                var directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory))
                    Directory.CreateDirectory(directory);
                var settingStr = JsonConvert.SerializeObject(data.ConfData, Indented ? Formatting.Indented : Formatting.None);
                List<IFileData> files = new List<IFileData>()
                {
                    new FileData(ConfName, settingStr)
                };
                // Cast throws if any template item is not an IFileData, and the catch below turns
                // that into SettingWriteError.
                files.AddRange(data.UserTemplateData.Cast<IFileData>());
                var exporter = new ZipExporter(null, "");
                return exporter.Export(files, password, path);
            }
            catch (Exception exception)
            {
                return new DALResult(DALError.SettingWriteError, exception.Message);
            }
        }
    }


}
