/*
 * Holds one channel's alarm and warning limits as a SQLite-mapped row, indexed by channel and time
 * stamp so lookups can use either. The four limits can be built from strings, doubles or ints, and
 * all are stored as doubles. The copy constructor hands the source Id to the base, then Set copies
 * the remaining fields. IsEqual compares every field except Id, so two rows with different ids but
 * the same content count as equal.
 */
using System;
using SQLite;

namespace Registrator.DAL.Db.Models
{
    public class ChannelDataConfData : BaseData<long>, IChannelDataConfData
    {

        [IndexedAttribute]
        public byte ChannelId { get; set; }
        [IndexedAttribute]
        public long DateTime { get; set; }

        public double AlarmMaxLevel { get; set; }
        public double AlarmMinLevel { get; set; }
        public double WarningMaxLevel { get; set; }
        public double WarningMinLevel { get; set; }
        public byte EnableAlarmWarning { get; set; }

        public ChannelDataConfData():base() { }

        /// <summary>
        /// The strings go through Double.Parse with the current culture, so "1.5" can fail or be
        /// misread where a comma is the decimal mark. Null or non-numeric text throws, and no
        /// object is built. The parameters come min before max, the reverse of the property order.
        /// </summary>
        public ChannelDataConfData(byte id, long dateTime,string alarmMinLevel,string alarmMaxLevel,string warningMinLevel,string warningMaxLevel, byte enableAlarmWarning=0) {
            ChannelId = id;
            DateTime = dateTime;
            AlarmMinLevel = Double.Parse(alarmMinLevel);
            AlarmMaxLevel = Double.Parse(alarmMaxLevel);
            WarningMinLevel = Double.Parse(warningMinLevel);
            WarningMaxLevel = Double.Parse(warningMaxLevel);
            EnableAlarmWarning = enableAlarmWarning;
        }

        public ChannelDataConfData(byte id, long dateTime, double alarmMinLevel, double alarmMaxLevel, double warningMinLevel, double warningMaxLevel, byte enableAlarmWarning = 0) {
            ChannelId = id;
            DateTime = dateTime;
            AlarmMinLevel = alarmMinLevel;
            AlarmMaxLevel = alarmMaxLevel;
            WarningMinLevel = warningMinLevel;
            WarningMaxLevel = warningMaxLevel;
            EnableAlarmWarning = enableAlarmWarning;
        }

        /// <summary>
        /// Int limits widen to double without loss; for example, 40 becomes 40.0.
        /// </summary>
        public ChannelDataConfData(byte id, long dateTime, int alarmMinLevel, int alarmMaxLevel, int warningMinLevel, int warningMaxLevel, byte enableAlarmWarning = 0) {
            ChannelId = id;
            DateTime = dateTime;
            AlarmMinLevel = alarmMinLevel;
            AlarmMaxLevel = alarmMaxLevel;
            WarningMinLevel = warningMinLevel;
            WarningMaxLevel = warningMaxLevel;
            EnableAlarmWarning = enableAlarmWarning;
        }


        public ChannelDataConfData(IChannelDataConfData channelData):base(channelData.Id) {
            Set(channelData);
        }

        /// <summary>
        /// Limits are compared with exact == on doubles, so a limit parsed from "0.1" and one
        /// computed as 0.3 - 0.2 are not equal.
        /// </summary>
        public bool IsEqual(IChannelDataConfData channelData)=>
            ChannelId == channelData.ChannelId
            && DateTime == channelData.DateTime
            && AlarmMaxLevel == channelData.AlarmMaxLevel
            && AlarmMinLevel == channelData.AlarmMinLevel
            && WarningMaxLevel == channelData.WarningMaxLevel
            && WarningMinLevel == channelData.WarningMinLevel
            && EnableAlarmWarning==channelData.EnableAlarmWarning;
        

        public void Set(IChannelDataConfData channelData) {
            ChannelId = channelData.ChannelId;
            DateTime = channelData.DateTime;
            AlarmMaxLevel = channelData.AlarmMaxLevel;
            AlarmMinLevel = channelData.AlarmMinLevel;
            WarningMaxLevel = channelData.WarningMaxLevel;
            WarningMinLevel = channelData.WarningMinLevel;
            EnableAlarmWarning = channelData.EnableAlarmWarning;
        }
    }
}
