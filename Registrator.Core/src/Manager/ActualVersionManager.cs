/*
 * Keeps the app's build number and its stability flags in a JSON file read through IFileService,
 * using snake_case keys set by JsonProperty. The constructor loads the file once into an
 * ActualVersionInfo that is kept for the object's lifetime. The two update methods change that
 * same instance and write the whole object back. Failures are sent to App Center Crashes and
 * swallowed. A missing or unreadable file therefore yields the defaults (build 0), and a failed
 * save leaves the in-memory change unsaved.
 */
using System;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Registrator.Core.Service;
using Xamarin.Essentials;

namespace Registrator.Core.Manager
{
    public class ActualVersionManager : IActualVersionManager
    {
        #region Data

        private IFileService _fileService;
        private ActualVersionInfo ActualVersionInfo { get; }

        private string fileName { get; }

        #endregion

        #region Props

        public int BuildVersion => ActualVersionInfo.ActualVersion;
        public string Version { get; }
        public string FormatterVersionBuild { get; }

        #endregion

        #region ctor

        /// <summary>
        /// The field assignments must come before Load, which reads _fileService and fileName, and
        /// BuildVersion is read only after Load. For example, app version "1.2.0" with
        /// actual_version 15 gives "1.2.0 сборка 15".
        /// </summary>
        public ActualVersionManager(IFileService fileService, string fileName)
        {
            _fileService = fileService;
            this.fileName = fileName;
            this.ActualVersionInfo = Load();
            Version = AppInfo.Version.ToString();
            FormatterVersionBuild = $"{Version} сборка {BuildVersion}";
        }

        #endregion

        #region Method

        private ActualVersionInfo Load()
        {
            try
            {
                var actualVersionJsonStr = _fileService.Load(fileName);
                var actualVersion = JsonConvert.DeserializeObject<ActualVersionInfo>(actualVersionJsonStr);
                // Input such as the JSON literal null deserializes to null without an exception.
                // Throwing here routes that case to the catch, so it is logged and replaced by the
                // defaults.
                if (actualVersion==null)
                {
                    throw new NullReferenceException($"ActualVersionInfo is null by str: {actualVersionJsonStr}");
                }

                return actualVersion;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return ActualVersionInfo.Default();
            }
        }

        public void SetNewVersion(int newVersion)
        {
            try
            {
                this.ActualVersionInfo.NewVersion = newVersion;
                _fileService.Save(fileName, JsonConvert.SerializeObject(this.ActualVersionInfo));
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        public void ThisVersionIsStable()
        {
            try
            {
                // Skipping the save when the flag is already set avoids rewriting the file on
                // every call.
                if (ActualVersionInfo.ActualVersionIsStable==true)
                    return;

                this.ActualVersionInfo.ActualVersionIsStable=true;
                _fileService.Save(fileName, JsonConvert.SerializeObject(this.ActualVersionInfo));
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        #endregion
    }

    public class ActualVersionInfo
    {
        [JsonProperty("actual_version")] public int ActualVersion { get; set; }

        [JsonProperty("new_version")] public int? NewVersion { get; set; }

        [JsonProperty("actual_version_is_stable")]
        public bool ActualVersionIsStable { get; set; }
        
        [JsonProperty("last_stable_version")]
        public int LastStableVersion { get; set; }

        /// <summary>
        /// The fallback used when loading fails: every number is zero, the flag is false, and there
        /// is no pending new version.
        /// </summary>
        public static ActualVersionInfo Default()
        {
            return new ActualVersionInfo()
            {
                ActualVersionIsStable = false,
                ActualVersion = 0,
                LastStableVersion = 0,
                NewVersion = null
            };
        }
    }
}
