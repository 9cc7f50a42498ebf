/*
 * Carries the values needed to create a measurement channel on a device. It is filled only through
 * its constructor and exchanged as JSON by Newtonsoft.Json. Eight properties map to snake_case
 * keys, while the four thresholds and their four enable flags carry no attribute, so they
 * serialize under their C# names, such as AlarmMax. EditChannelForm reuses it by inheritance.
 */
using Newtonsoft.Json;

namespace Registrator.Core.Models.Managment
{
    public class AddChannelForm
    {
        #region -- Public properties --

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("device_id")]
        public int DeviceId { get; set; }

        [JsonProperty("number")]
        public int Number { get; set; }

        [JsonProperty("parameter_code")]
        public string ParameterCode { get; set; }

        [JsonProperty("mul")]
        public double Mul { get; set; }

        [JsonProperty("measure_type")]
        public string MeasureType { get; set; }

        [JsonProperty("is_record")]
        public bool IsRecord { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; }

        /// <summary>
        /// Each threshold pairs with the like-named Enable flag; the form only stores both, with no
        /// check that a min lies below its max.
        /// </summary>
        public double AlarmMax { get; set; }

        public double AlarmMin { get; set; }

        public double WarningMax { get; set; }

        public double WarningMin { get; set; }

        public bool AlarmMaxEnable { get; set; }

        public bool AlarmMinEnable { get; set; }

        public bool WarningMaxEnable { get; set; }

        public bool WarningMinEnable { get; set; }

        #endregion -- Public properties --


        #region -- Init --

        /// <summary>
        /// Parameters list each pair min before max, unlike the property order, so a positional
        /// call with (..., 0, 100, 10, 90, ...) sets AlarmMin 0, AlarmMax 100, WarningMin 10 and
        /// WarningMax 90; hexColor lands in Color.
        /// </summary>
        public AddChannelForm(string name, int deviceId, int number, string parameterCode, bool isRecord,
            string hexColor, string measureType, double alarmMin, double alarmMax, double warningMin, double warningMax, 
            bool alarmMinEnable, bool alarmMaxEnable, bool warningMinEnable, bool warningMaxEnable)
        {
            Name = name;
            DeviceId = deviceId;
            Number = number;
            ParameterCode = parameterCode;
            Color = hexColor;
            IsRecord = isRecord;
            MeasureType = measureType;

            AlarmMax = alarmMax;
            AlarmMin = alarmMin;
            WarningMax = warningMax;
            WarningMin = warningMin;

            AlarmMinEnable = alarmMinEnable;
            AlarmMaxEnable = alarmMaxEnable;
            WarningMinEnable = warningMinEnable;
            WarningMaxEnable = warningMaxEnable;
        }

        #endregion -- Init --
    }
}
