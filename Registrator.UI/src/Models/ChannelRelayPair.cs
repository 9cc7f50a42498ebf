/*
 * Identifies a relay by channel id and relay id, both set only through the constructors; the
 * single-argument constructor uses relay id 0, which stands for all relays.
 */
namespace Registrator.UI.Models
{
    /// <summary>
    /// Class for identify relay
    /// </summary>
    public class ChannelRelayPair
    {
        public int ChannelId { get; private set; }
        /// <summary>
        /// 0 - all relay
        /// </summary>
        public int RelayId { get; private set; }

        public ChannelRelayPair(int channelId, int relayId)
        {
            ChannelId = channelId;
            RelayId = relayId;
        }

        public ChannelRelayPair(int channelId)
        {
            ChannelId = channelId;
            RelayId = 0;
        }
    }
}
