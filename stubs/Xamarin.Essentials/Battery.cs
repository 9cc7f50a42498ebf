// Stands in for Xamarin.Essentials.Battery and its enums and event arguments: the state is what
// the host sets with Battery.Set (default: full and on mains power); a change raises
// BatteryInfoChanged.
using System;

namespace Xamarin.Essentials
{
    public enum BatteryState
    {
        Unknown,
        Charging,
        Discharging,
        Full
    }

    public enum BatteryPowerSource
    {
        Unknown,
        Battery,
        AC
    }

    public class BatteryInfoChangedEventArgs : EventArgs
    {
        public BatteryInfoChangedEventArgs(double level, BatteryState state, BatteryPowerSource source)
        {
            ChargeLevel = level;
            State = state;
            PowerSource = source;
        }

        public double ChargeLevel { get; }

        public BatteryState State { get; }

        public BatteryPowerSource PowerSource { get; }
    }

    public static class Battery
    {
        public static event EventHandler<BatteryInfoChangedEventArgs> BatteryInfoChanged;

        public static double ChargeLevel { get; private set; } = 1.0;

        public static BatteryState State { get; private set; } = BatteryState.Full;

        public static BatteryPowerSource PowerSource { get; private set; } = BatteryPowerSource.AC;

        /// <summary>
        /// Host side: sets the battery state and raises BatteryInfoChanged if anything changed.
        /// </summary>
        public static void Set(double chargeLevel, BatteryState state, BatteryPowerSource powerSource)
        {
            if (chargeLevel == ChargeLevel && state == State && powerSource == PowerSource)
            {
                return;
            }

            ChargeLevel = chargeLevel;
            State = state;
            PowerSource = powerSource;
            BatteryInfoChanged?.Invoke(null, new BatteryInfoChangedEventArgs(chargeLevel, state, powerSource));
        }
    }
}
