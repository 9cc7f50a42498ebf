/*
 * Read-only bundle of channel, device and relay configuration collections. It is serialized with
 * Newtonsoft.Json under the names "channel", "device" and "relay".
 */
using Newtonsoft.Json;
using Registrator.DAL.Db.Models;
using System.Collections.Generic;

namespace Registrator.DAL.Sync
{
    public class ConfData : IConfData
    {
		[JsonProperty("channel")]
		public IEnumerable<IChannelConfData> ChannelConf { get; }
		[JsonProperty("device")]
		public IEnumerable<IDeviceConfData> DeviceConf { get; }
		[JsonProperty("relay")]
		public IEnumerable<IRelayConfData> RelayConf { get; }

		public ConfData(IEnumerable<IChannelConfData> channelConf, IEnumerable<IDeviceConfData> deviceConf, IEnumerable<IRelayConfData> relayConf)
		{
			ChannelConf = channelConf;
			DeviceConf = deviceConf;
			RelayConf = relayConf;
		}
	}
}
