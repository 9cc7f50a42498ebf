/*
 * Carries the fields needed to register a device: its protocol, serial or TCP connection settings,
 * timeouts, packet-read switch and template code, read from JSON via snake_case keys. It has no
 * constructor, so it is built by setting properties, and its fields reappear in DeviceConfig.
 */
using Newtonsoft.Json;
using Registrator.Core.Templates;

namespace Registrator.Core.Models.Managment
{
    public class AddDeviceForm
    {
        #region -- Public properties --

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("protocol")]
        public Protocol Protocol { get; set; }

        /// <summary>
        /// The InterfacePort value travels under the key port_number.
        /// </summary>
        [JsonProperty("port_number")]
        public InterfacePort InterfacePort { get; set; }

        [JsonProperty("serial_speed")]
        public uint SerialSpeed { get; set; }

        [JsonProperty("serial_setup")]
        public SerialSetup SerialSetup { get; set; }

        /// <summary>
        /// Lacks a JsonProperty attribute, so its JSON key is Address.
        /// </summary>
        public uint Address { get; set; }

        [JsonProperty("tcp_address")]
        public string TcpAddress { get; set; }

        [JsonProperty("tcp_port")]
        public uint TcpPort { get; set; }

        [JsonProperty("read_timeout")]
        public uint ReadTimeout { get; set; }

        [JsonProperty("write_timeout")]
        public uint  WriteTimeout { get; set; }

        [JsonProperty("allow_packet_read")]
        public bool  AllowPacketRead { get; set; }

        [JsonProperty("template_code")]
        public TemplateCode  TemplateCode { get; set; }

        #endregion -- Public properties --
    }
}
