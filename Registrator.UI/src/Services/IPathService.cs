/*
 * Supplies file paths for the six databases: device, channel, channel configuration, data, relay
 * configuration and relay data.
 */
namespace Registrator.UI.Services
{
    public interface IPathService
    {
        string DeviceDbPath { get; }
        string ChannelDbPath { get; }
        string ChannelConfDbPath { get; }
        string DataDbPath { get; }
        string RelayConfDbPath { get; }
        string RelayDataDbPath { get; }
    }
}
