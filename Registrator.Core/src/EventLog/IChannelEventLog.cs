/*
 * Records channel events by channel number and name: adding and deleting channels, edits given as
 * ChannelProperty wrappers, and adding, removing or editing a relay by its number.
 */
using Registrator.Core.Communication;
using Registrator.Core.Models.LowLevelModels;

namespace Registrator.Core.EventLog {
    public interface IChannelEventLog {
        void LogAdd(byte channelNumber, string channelName);
        void LogDelete(byte channelNumber, string channelName);
        void LogEdit(byte channelNumber, PropertyWrapper<ChannelProperty>[] properties);
        void LogRelayAdd(byte channelNumber, string channelName, int relayNumber);
        void LogRelayDelete(byte channelNumber, string channelName, int relayNumber);
        void LogRelayEdit(byte channelNumber, string channelName, int relayNumber);
    }
}
