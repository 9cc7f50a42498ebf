/*
 * Maps the same channel reading as ChannelLiteDbData onto a SQLite table, with its own
 * auto-increment key and indexes on channel and time. IsEqual and Set take a ChannelLiteDbData, as
 * its declared interfaces name.
 */
using Jalmenex.Base.Db;
using Registrator.DAL.Db.Models;
using SQLite;
using System;

namespace Registrator.DAL.Db.Models.InnerDb
{
    public class ChannelSQLiteDbData : IEquatable<ChannelLiteDbData>, IBaseDbData<ChannelLiteDbData, int>
    {
        /// <summary>
        /// SQLite assigns this key on insert; on a new object it stays 0 until then.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [IndexedAttribute]
        public byte ChannelId { get; set; }
        [IndexedAttribute]
        public long DateTime { get; set; }
        public double Value { get; set; }
        public short ErrorCode { get; set; }

        public ChannelSQLiteDbData() : base() { }
        public ChannelSQLiteDbData(IChannelData channelData)
        {
            ChannelId = channelData.ChannelId;
            DateTime = channelData.DateTime;
            Value = channelData.Value;
            ErrorCode = channelData.ErrorCode;
        }
        public bool IsEqual(ChannelLiteDbData channelData)
        {
            return ChannelId == channelData.ChannelId
                 && DateTime == channelData.DateTime
                 && Value == channelData.Value
                 && ErrorCode == channelData.ErrorCode;
        }

        /// <summary>
        /// As in ChannelLiteDbData, ChannelId and Id keep their current values.
        /// </summary>
        public void Set(ChannelLiteDbData channelData)
        {
            DateTime = channelData.DateTime;
            Value = channelData.Value;
            ErrorCode = channelData.ErrorCode;
        }
    }
}
