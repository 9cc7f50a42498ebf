/*
 * Holds one measured sample of a channel: a double value, an error code and a time from
 * BaseDataItem, plus an indexed byte channel number. Public constructors accept the value and
 * error code in several numeric forms and narrow them to the stored types. Internal ones rebuild a
 * sample from the two inner database row types with an explicit id.
 */
using Registrator.DAL.Db.Models.InnerDb;
using SQLite;
using System;

namespace Registrator.DAL.Db.Models
{
    public class ChannelData : BaseDataItem<long, double>, IChannelData
    {
        [Indexed]
        public byte ChannelId { get; set; }

        public ChannelData() : base()
        {
            DateTime = 0;
        }

        public ChannelData(byte id, long dateTime, double value, short errorCode = 0) : base(dateTime, value, errorCode)
        {
            ChannelId = id;
        }

        /// <summary>
        /// The int error code is cast unchecked to short, so values outside -32768..32767 wrap;
        /// 70000 is stored as 4464.
        /// </summary>
        public ChannelData(byte id, long dateTime, double value, int errorCode) : base(dateTime, value, (short)errorCode)
        {
            ChannelId = id;
        }

        public ChannelData(byte id, long dateTime, int value, int errorCode = 0) : base(dateTime, value, (short)errorCode)
        {
            ChannelId = id;
        }

        /// <summary>
        /// Конструктор для копирования в базу данных в памяти
        /// </summary>
        /// <param name="channelData"></param>
        public ChannelData(IChannelData channelData) : base(channelData.Id)
        {
            // Id comes from the base constructor because Set, here and in BaseDataItem, does not
            // copy it.
            Set(channelData);
        }

        internal ChannelData(int id, ChannelLiteDbData channelData) : base(id)
        {
            ChannelId = channelData.ChannelId;
            DateTime = channelData.DateTime;
            Value = channelData.Value;
            ErrorCode = channelData.ErrorCode;
        }

        internal ChannelData(int id, ChannelSQLiteDbData channelData) : base(id)
        {
            ChannelId = channelData.ChannelId;
            DateTime = channelData.DateTime;
            Value = channelData.Value;
            ErrorCode = channelData.ErrorCode;
        }

        /// <summary>
        /// Сравнение на равенство
        /// </summary>
        /// <param name="channelData"></param>
        /// <returns></returns>
        public bool IsEqual(IChannelData channelData)
        {
            // Times are in 100 ns ticks, so 10,000,000 is one second and the bounds are strict:
            // samples 0.5 s apart match, samples exactly 1 s apart do not. Id is ignored.
            return ChannelId == channelData.ChannelId &&
                DateTime > channelData.DateTime - 10000000 &&
                DateTime < channelData.DateTime + 10000000 &&
                Value == channelData.Value && ErrorCode == channelData.ErrorCode;
        }

        public void Set(IChannelData channelData)
        {
            ChannelId = channelData.ChannelId;
            base.Set(channelData);
        }

        public override string ToString()
        {
            // Value is formatted with the current culture, so its decimal separator can differ
            // between machines.
            return String.Format("{0};{1};{2};{3};{4}", Id, DateTime, ChannelId, Value, ErrorCode);
        }
    }
}
