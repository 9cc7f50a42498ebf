/*
 * Stores per-channel alarm and warning limit records, each stamped with a time in ticks, on top of
 * BaseDataDbManager. The overrides tell the base how to copy between the interface model and the
 * stored ChannelDataConfData row, and which column, "ChannelId", identifies a channel. Before each
 * insert, OnCreating keeps the table within MAX_COUNT rows by asking Remove to drop the overflow.
 */
using System;
using Jalmenex.Base;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Db.Manager
{
    public sealed class DataConfDbManager : BaseDataDbManager<ChannelDataConfData, IChannelDataConfData>, IDataConfDbManager
    {
        /// <summary>
        /// When no write configuration is given, a by-day configuration of 365 is used. The read
        /// configuration is forwarded unchanged, including null.
        /// </summary>
        public DataConfDbManager(string path, bool isCopyData = false, bool isOpened = false, IDataTimeConf writeDataTimeConf = null, IDataTimeConf readDataTimeConf = null)
            : base(path, isCopyData, isOpened, writeDataTimeConf ?? DataTimeConf.CreateByDay(365), readDataTimeConf)
        {
        }

        protected override IBaseDbData CreateDbData(IChannelDataConfData model)
        {
            return new ChannelDataConfData(model);
        }

        protected override IChannelDataConfData CreateData(ChannelDataConfData data)
        {
            return new ChannelDataConfData(data);
        }

        protected override string GetDataIdName()
        {
            return "ChannelId";
        }

        /// <summary>
        /// Stamps the record with DateTime.Now.Ticks, which is local time, and then inserts it
        /// through the inherited Create.
        /// </summary>
        public Result<long> Add(byte channelId, double alarmMin, double alarmMax, double warningMin, double warningMax, byte enableAlarmWarning = 0)
        {
            return Create(new ChannelDataConfData(channelId, DateTime.Now.Ticks, alarmMin, alarmMax, warningMin,
                warningMax, enableAlarmWarning));
        }

        public Result<long> Add(byte channelId, long dateTime, double alarmMin, double alarmMax, double warningMin, double warningMax, byte enableAlarmWarning = 0)
        {
            return Create(new ChannelDataConfData(channelId, dateTime, alarmMin, alarmMax, warningMin, warningMax, enableAlarmWarning));
        }

        public DALResult MarkForDeletion(int id)
        {
            return new DALResult(DALError.DbWriteError, "Not Implemetation MarkForDeletion(int id)");
        }

        public const int MAX_COUNT = 280320;

        /// <summary>
        /// Example: with 280,000 rows stored and 500 new ones, 280,500 exceeds 280,320 by 180, so
        /// 180 goes to Remove and Remove's result is returned. A failed Count is passed back with
        /// its code and message. Within the cap, the result is 0.
        /// </summary>
        protected override Result<int> OnCreating(int count)
        {
            var countDb = Count();

            if (countDb.IsError)
            {
                return new Result<int>(countDb.ErrorCode, countDb.Message);
            }

            if (countDb.Data + count > MAX_COUNT)
            {
                return Remove(0, GetDayBefore().Ticks, countDb.Data + count - MAX_COUNT);
            }

            return new Result<int>(0);
        }

        /// <summary>
        /// Returns midnight of today in local time, one year back. DateTime.AddYears turns February
        /// 29 into February 28.
        /// </summary>
        protected override DateTime GetLastMinTime()
        {
            return DateTime.Today.AddYears(-1);
        }
    }
}
