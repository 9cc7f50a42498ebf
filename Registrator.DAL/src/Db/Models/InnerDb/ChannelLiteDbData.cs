/*
 * Holds one channel reading (channel, time, value and error code). It can be built from any
 * IChannelData, and IsEqual and Set work against another instance of the same type.
 */
using Jalmenex.Base.Db;
using Registrator.DAL.Db.Models;
using SQLite;
using System;

namespace Registrator.DAL.Db.Models.InnerDb
{
    public class ChannelLiteDbData : BaseIntConfData, IEquatable<ChannelLiteDbData>, IBaseDbData<ChannelLiteDbData, int>
    {
        public byte ChannelId { get; set; }
        public long DateTime { get; set; }
        public double Value { get; set; }
        public short ErrorCode { get; set; }

        public ChannelLiteDbData() : base() { }
        public ChannelLiteDbData(IChannelData channelData) {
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
        /// ChannelId is not copied, so the target keeps its channel even though IsEqual still
        /// compares it. Copying a reading from another channel leaves the two unequal.
        /// </summary>
        public void Set(ChannelLiteDbData channelData)
        {
            DateTime = channelData.DateTime;
            Value = channelData.Value;
            ErrorCode = channelData.ErrorCode;
        }
    }
}
