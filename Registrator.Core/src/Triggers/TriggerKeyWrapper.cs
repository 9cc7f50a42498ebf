/*
 * Builds the string keys that name trigger conditions: per channel (alarm and warning limits,
 * communication), per channel and relay, or fixed keys for power, sync and USB detach.
 */
namespace Registrator.Core.Triggers
{
    public class TriggerKeyWrapper
    {
        public string Key { get; }

        /// <summary>
        /// Being private, the constructor leaves the factory methods below as the only way to get a
        /// key, so every key has one of their formats.
        /// </summary>
        private TriggerKeyWrapper(string key)
        {
            Key = key;
        }

        /// <summary>
        /// The channel number is embedded as given with no range check; for example, AlarmMin(3)
        /// gives "ch_amin_3".
        /// </summary>
        public static TriggerKeyWrapper AlarmMin(int channelNumber) { return new TriggerKeyWrapper($"ch_amin_{channelNumber}"); }
        public static TriggerKeyWrapper AlarmMax(int channelNumber) { return new TriggerKeyWrapper($"ch_amax_{channelNumber}"); }
        public static TriggerKeyWrapper WarningMin(int channelNumber) { return new TriggerKeyWrapper($"ch_wmin_{channelNumber}"); }
        public static TriggerKeyWrapper WarningMax(int channelNumber) { return new TriggerKeyWrapper($"ch_wmax_{channelNumber}"); }
        public static TriggerKeyWrapper Communication(int channelNumber) { return new TriggerKeyWrapper($"ch_comm_{channelNumber}"); }
        /// <summary>
        /// The channel comes before the relay, so RelayCommunication(2, 5) gives "rl_comm_2_5".
        /// </summary>
        public static TriggerKeyWrapper RelayCommunication(int channelNumber, int relayNumber) { return new TriggerKeyWrapper($"rl_comm_{channelNumber}_{relayNumber}"); }
        /// <summary>
        /// Each call returns a new instance, and equality is not overridden, so compare Key values
        /// rather than the wrappers.
        /// </summary>
        public static TriggerKeyWrapper Power() { return new TriggerKeyWrapper("power"); }
        public static TriggerKeyWrapper Sync() { return new TriggerKeyWrapper("sync"); }
        public static TriggerKeyWrapper UsbDetachWithoutSync() { return new TriggerKeyWrapper("usb_notsync"); }
    }
}
