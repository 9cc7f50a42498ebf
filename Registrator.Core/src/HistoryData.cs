/*
 * Holds archived channel readings and the alarm and warning threshold settings that applied over
 * time, as returned by the history queries. ChannelData is a graph point whose X is the DateTime
 * tick count and whose Y is the reading. ConfigData stores the four threshold levels and their
 * enable flags. When ConfigData is built from stored data, the flags are unpacked from a single
 * bit-packed byte.
 */
using Registrator.DAL.Db.Models;
using Jalmenex.Base.Extensions;
using Jalmenex.Base.Graph;
using System;
using System.Collections.Generic;
using Registrator.Core.Models;

namespace Registrator.Core
{
    /// <summary>
    /// Both lists stay null until a caller assigns them, because the parameterless constructor sets
    /// nothing.
    /// </summary>
    public class HistoryData
    {
        public List<ChannelData> Data { get; set; }

        public List<ConfigData> Config { get; set; }

        public HistoryData()
        {
        }
    }

    public class ConfigData
    {
        public DateTime DateTime { get; }
        public double AlarmMax { get; }
        public double AlarmMin { get; }
        public double WarningMax { get; }
        public double WarningMin { get; }

        public bool AlarmMaxEnable { get; set; }
        public bool AlarmMinEnable { get; set; }
        public bool WarningMaxEnable { get; set; }
        public bool WarningMinEnable { get; set; }

        public ConfigData(IChannelDataConfData data)
        {
            // The stored time is a tick count, so it is rebuilt with the DateTime(long ticks)
            // constructor, which gives an Unspecified Kind.
            this.DateTime = new DateTime(data.DateTime);
            this.AlarmMax = data.AlarmMaxLevel;
            this.AlarmMin = data.AlarmMinLevel;
            this.WarningMax = data.WarningMaxLevel;
            this.WarningMin = data.WarningMinLevel;

            // Bits 0 to 3 map to alarm max, alarm min, warning max and warning min. For example 5
            // (binary 0101) enables alarm max and warning max only, and any higher bits are
            // ignored.
            var byteConf = data.EnableAlarmWarning;
            this.AlarmMaxEnable = byteConf.GetBit(0);
            this.AlarmMinEnable = byteConf.GetBit(1);
            this.WarningMaxEnable = byteConf.GetBit(2);
            this.WarningMinEnable = byteConf.GetBit(3);
        }

        public ConfigData(Channel channel)
        {
            // A snapshot of the live channel settings is stamped with the current local time, not
            // a stored time.
            this.DateTime = System.DateTime.Now;
            this.AlarmMax = channel.Settings.AlarmMaxValue;
            this.AlarmMin = channel.Settings.AlarmMinValue;
            this.WarningMax = channel.Settings.WarningMaxValue;
            this.WarningMin = channel.Settings.WarningMinValue;

            this.AlarmMaxEnable = channel.Settings.AlarmMaxEnable;
            this.AlarmMinEnable = channel.Settings.AlarmMinEnable;
            this.WarningMaxEnable = channel.Settings.WarningMaxEnable;
            this.WarningMinEnable = channel.Settings.WarningMinEnable;

        }

        /// <summary>
        /// This overload leaves all four enable flags false; they can be set afterwards through
        /// their settable properties.
        /// </summary>
        public ConfigData(DateTime dateTime, double alarmMax, double alarmMin, double warningMax, double warningMin)
        {
            this.DateTime = dateTime;
            this.AlarmMax = alarmMax;
            this.AlarmMin = alarmMin;
            this.WarningMax = warningMax;
            this.WarningMin = warningMin;
        }

    }

    public class ChannelData : IGraphPoint
    {
        public DateTime DateTime { get; }

        public double Value { get; }

        /// <summary>
        /// With the error flag set to true, any reference to this property fails compilation.
        /// </summary>
        [Obsolete("Do not use", true)]
        public int Precision { get; }

        public bool IsError { get; }

        public short ErrorCode { get; }

        /// <summary>
        /// Ticks serve as the graph X axis, so points order by time at 100-nanosecond resolution.
        /// </summary>
        public long X => DateTime.Ticks;

        public double Y => Value;

        public ChannelData(IChannelData data)
        {
            this.DateTime = new DateTime(data.DateTime);
            this.Value = data.Value;
            // Any nonzero code marks the point as an error; 0 means a good reading.
            this.IsError = data.ErrorCode != 0;
            this.ErrorCode = data.ErrorCode;
        }

        public ChannelData(DateTime dt, double value, short errorCode)
        {
            DateTime = dt;
            Value = value;
            IsError = errorCode != 0;
            this.ErrorCode = errorCode;
        }

        public ChannelData(Channel channel)
        {
            DateTime = channel.UpdateTime;
            Value = channel.DValue;
            IsError = channel.ErrorCode != 0;
            ErrorCode = (short)channel.ErrorCode;
        }

        /// <summary>
        /// Points match when their tick counts are exactly equal and their values agree through
        /// IsEqual with a tolerance of 1e-07. A null argument gives false.
        /// </summary>
        public bool Equals(IGraphPoint data)
        {
            if (data == null)
            {
                return false;
            }
            else
            {
                return X == data.X && Y.IsEqual(data.Y, 1e-07);
            }
        }
    }
}
