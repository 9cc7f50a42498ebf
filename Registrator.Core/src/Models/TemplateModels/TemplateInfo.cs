/*
 * Describes one device template as read from JSON: its code and file name, the protocols and
 * device type it supports, and device name and description text held in string-keyed dictionaries.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Registrator.Core.Models.TemplateModels
{
    public class TemplateInfo
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("protocols")]
        public Protocol[] SupportedProtocols { get; set; }

        [JsonProperty("type")]
        public DeviceType Type { get; set; }

        [JsonProperty("device_name")]
        public Dictionary<string, string> DeviceName { get; set; }

        [JsonProperty("description")]
        public Dictionary<string, string> Description { get; set; }
    }
}
