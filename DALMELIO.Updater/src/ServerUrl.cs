/*
 * One entry of the manifest's server_url array, mapped from JSON: a type, login, password and
 * address.
 */
using Newtonsoft.Json;

namespace DALMELIO.Updater
{
    public class ServerUrl
    {
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("login")]
        public string Login { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
