/*
 * JSON shape of the system file, with snake_case keys mapped to the properties.
 */
using Newtonsoft.Json;

namespace Registrator.Core.Settings
{
    public class SystemSettingsModel
    {
        [JsonProperty("mac_address")]
        public string MacAddress { get; set; }

        [JsonProperty("factory_number")]
        public string FactoryNumber { get; set; }

        [JsonProperty("imei")]
        public string Imei { get; set; }

        [JsonProperty("installer_version")]
        public string InstallerVersion { get; set; }

        /// <summary>
        /// Returns a new instance on each read, so changes a caller makes to one default never
        /// affect the next.
        /// </summary>
        public static SystemSettingsModel Default
        {
            get => new SystemSettingsModel() { FactoryNumber = "000000000000", Imei = "000000000000", InstallerVersion = "1.0", MacAddress = "XXXX-XXXX-XXXX-XXXX" };
        }
    }
}
