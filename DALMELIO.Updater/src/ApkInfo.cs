/*
 * One entry of the manifest's "apks" array, mapped from JSON by Newtonsoft. Url is a relative path
 * used under both the source address and the local version folder, and Md5 is a hex digest.
 */
using Newtonsoft.Json;

namespace DALMELIO.Updater
{
    public class ApkInfo
    {
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("bundle")]
        public string Bundle { get; set; }
        [JsonProperty("version")]
        public int Version { get; set; }
        [JsonProperty("md5")]
        public string Md5 { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("launcher")]
        public bool Launcher { get; set; }

        /// <summary>
        /// Neither comes from the manifest; both are set by BaseUpdater.DownloadFiles once the file
        /// is copied or found already valid.
        /// </summary>
        public int Size { get; internal set; }
        public bool IsDownloaded { get; internal set; }
    }
}
