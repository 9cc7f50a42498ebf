/*
 * Holds a time span as a unit (days, hours or minutes) and a count, with the constructor private
 * so instances come only from the static factories. AlarmDbManager uses CreateByDay(3650) for its
 * default read and write spans.
 */
using System;

namespace Registrator.DAL.Db.Manager
{
    public class DataTimeConf : IDataTimeConf
    {
        public static readonly int DAYS = 7; // кол-во дней "Срока давности" по умолчанию для данных

        public DataTimeType Type { get; }
        public uint Value { get; }

        private DataTimeConf(DataTimeType type, uint value)
        {
            Type = type;
            Value = value;
        }

        public static DataTimeConf CreateByDay(uint value) => new DataTimeConf(DataTimeType.days, value);
        /// <summary>
        /// An int literal such as 3650 binds to this overload rather than the uint one, and the
        /// value is then cast to uint.
        /// </summary>
        public static DataTimeConf CreateByDay(int value) => new DataTimeConf(DataTimeType.days, (uint)value);
        public static DataTimeConf CreateByHour(uint value) => new DataTimeConf(DataTimeType.hours, value);
        public static DataTimeConf CreateByMinute(uint value) => new DataTimeConf(DataTimeType.minutes, value);
    }
}
