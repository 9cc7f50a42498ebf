/*
 * Groups a device's configuration into channel, device and relay collections, as held by
 * ISettingsData.ConfData.
 */
using Registrator.DAL.Db.Models;
using System.Collections.Generic;

namespace Registrator.DAL.Sync
{
    public interface IConfData
    {
        IEnumerable<IChannelConfData> ChannelConf { get; }
        IEnumerable<IDeviceConfData> DeviceConf { get; }
        IEnumerable<IRelayConfData> RelayConf { get; }
    }
}
