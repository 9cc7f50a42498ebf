/*
 * Concrete manifest, read from JSON and saved back to it; it is the only manifest type whose
 * IsDownloaded flag the updater sets.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DALMELIO.Updater
{
    internal class UpdateInfo : IUpdateInfo
    {
        [JsonProperty("build_version")]
        public int BuildVersion { get; set; }
        [JsonProperty("build_datetime")]
        public long BuildDateTime { get; set; }
        [JsonProperty("description_url")]
        public string DescriptionUrl { get; set; }
        [JsonProperty("apks")]
        public List<ApkInfo> Apks { get; set; }
        [JsonProperty("server_url")]
        public ServerUrl[] ServerUrls { get; set; }
        
        [JsonProperty("is_downloaded")]
        public bool IsDownloaded { get; set; }
        public bool IsDownloading { get; set; }

        /// <summary>
        /// Treats BuildDateTime as seconds after the Unix epoch, so 86400 gives midnight of the
        /// following day. The result's Kind is Unspecified.
        /// </summary>
        public DateTime GetDateTime()
        {
            var result = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            result = result.AddSeconds(BuildDateTime);
            return result;
        }
    }
}
