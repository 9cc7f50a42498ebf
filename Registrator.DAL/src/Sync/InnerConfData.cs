/*
 * Mirror of ConfData using concrete element types and setters under the same JSON names;
 * JsonProperty lets Newtonsoft.Json include these internal members.
 */
using Newtonsoft.Json;
using Registrator.DAL.Db.Models;
using System.Collections.Generic;

namespace Registrator.DAL.Sync
{
    internal class InnerConfData
    {
		[JsonProperty("channel")]
		internal IEnumerable<ChannelConfData> ChannelConf { get; set; }
		[JsonProperty("device")]
		internal IEnumerable<DeviceConfData> DeviceConf { get; set; }
		[JsonProperty("relay")]
		internal IEnumerable<RelayConfData> RelayConf { get; set; }
    }
}
