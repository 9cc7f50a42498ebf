namespace Registrator.Core.Models
{
    /// <summary> Уставки предела и готовности </summary>
    public class AlarmWarningSettings
    {
        /// <summary> Уставка предела по максимуму </summary>
        public double AlarmMaxValue { get; }
        /// <summary> Уставка предела по минимуму </summary>
        public double AlarmMinValue { get; }
        /// <summary> Уставка готовности по максимуму </summary>
        public double WarningMaxValue { get; }
        /// <summary> Уставка готовности по минимуму </summary>
        public double WarningMinValue { get; }

        /// <summary> Уставка предела по максимуму выставлена? </summary>
        public bool AlarmMaxEnable { get; }
        /// <summary> Уставка предела по минимуму выставлена? </summary>
        public bool AlarmMinEnable { get; }
        /// <summary> Уставка готовности по максимуму выставлена? </summary>
        public bool WarningMaxEnable { get; }
        /// <summary> Уставка готовности по минимуму выставлена? </summary>
        public bool WarningMinEnable { get; }

        /// <summary>
        /// The values and enable flags are independent; a disabled limit keeps its value but is not
        /// meant to be checked.
        /// </summary>
        public AlarmWarningSettings(double alarmMax, double alarmMin, double warningMax, double warningMin, bool alarmMaxEnable, bool alarmMinEnable, bool warningMaxEnable, bool warningMinEnable)
        {
            AlarmMaxValue = alarmMax;
            AlarmMinValue = alarmMin;
            WarningMaxValue = warningMax;
            WarningMinValue = warningMin;
            AlarmMaxEnable = alarmMaxEnable;
            AlarmMinEnable = alarmMinEnable;
            WarningMaxEnable = warningMaxEnable;
            WarningMinEnable = warningMinEnable;
        }

        /// <summary>
        /// All limits are disabled, so the zero values take no part.
        /// </summary>
        public static AlarmWarningSettings CreateDefault()
        {
            return new AlarmWarningSettings(0, 0, 0, 0, false, false, false, false);
        }
    }
}
