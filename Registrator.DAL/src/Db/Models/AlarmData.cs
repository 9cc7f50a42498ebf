/*
 * Describes one alarm or warning event as a SQLite table row, with most columns indexed for
 * filtering and an Id inherited from BaseData<long>. The constructors fill every column directly.
 * They differ only in whether the tag arrives as text or a number and whether an id is given. The
 * copy constructor and Set share one path that copies all columns except Id. Read stamps the
 * current time and sets the read flag. IsEqual compares every column but Id, so two rows with
 * different keys and the same content count as equal.
 */
using System;
using SQLite;

namespace Registrator.DAL.Db.Models
{
    public class AlarmData : BaseData<long>, IAlarmData
    {
        [Indexed]
        public long DateTime { get; set; }
        /// <summary>
        /// Tag is stored as text, and the int-tag constructors convert with ToString, so tag 42 is
        /// stored and compared as "42".
        /// </summary>
        [Indexed]
        public string Tag { get; set; }
        /// <summary>
        /// Сообщение
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Номер канала
        /// </summary>
        [Indexed]
        public byte ChannelNumber { get; set; }
        /// <summary>
        /// Тип оповещения
        /// </summary>
        [Indexed]
        public int EventType { get; set; }
        /// <summary>
        /// Категория оповещения
        /// </summary>
        [Indexed]
        public int EventCategory { get; set; }
        /// <summary>
        /// Флаг активности события
        /// </summary>
        [Indexed]
        public bool IsActive { get; set; }
        /// <summary>
        /// Флаг того, что сообщение прочтено
        /// </summary>
        [Indexed]
        public bool IsReaded { get; set; }
        /// <summary>
        /// Дата и время прочтения сообщения
        /// </summary>
        [Indexed]
        public long ReadDateTime { get; set; }

        /// <summary>
        /// Отметить сообщение как прочитанное
        /// </summary>
        public void Read()
        {
            // The property named DateTime hides the System type inside this class, so the type
            // must be fully qualified here; the stamp is local time in ticks.
            ReadDateTime = System.DateTime.Now.Ticks;
            IsReaded = true;
        }

        /// <summary>
        /// Leaves every column at its default (Id 0, IsActive false, IsReaded false); a
        /// parameterless constructor is what sqlite-net uses to build rows read from a table.
        /// </summary>
        public AlarmData()
        {}

        /// <summary>
        /// Without an id, Id keeps its default 0 from BaseData; the defaults make a new event
        /// active and unread, with ReadDateTime 0.
        /// </summary>
        public AlarmData(long dateTime, string tag, string message, byte channelNumber, int eventType, int eventCategory, 
            bool isActive = true, bool isReaded = false, long readDateTime = 0) : base()
        {
            DateTime = dateTime;
            Tag = tag;
            Message = message;
            ChannelNumber = channelNumber;
            EventType = eventType;
            EventCategory = eventCategory;
            IsActive = isActive;
            IsReaded = isReaded;
            ReadDateTime = readDateTime;
        }

        /// <summary>
        /// Numeric-tag variant, so a row built with tag 42 and one built with the string "42" give
        /// true from IsEqual.
        /// </summary>
        public AlarmData(long dateTime, int tag, string message, byte channelNumber, int eventType, int eventCategory,
            bool isActive = true, bool isReaded = false, long readDateTime = 0) : base()
        {
            DateTime = dateTime;
            Tag = tag.ToString();
            Message = message;
            ChannelNumber = channelNumber;
            EventType = eventType;
            EventCategory = eventCategory;
            IsActive = isActive;
            IsReaded = isReaded;
            ReadDateTime = readDateTime;
        }

        /// <summary>
        /// The int id is widened to the long key of BaseData&lt;long&gt;.
        /// </summary>
        public AlarmData(int id, long dateTime, string tag, string message, byte channelNumber, int eventType, int eventCategory, 
            bool isActive = true, bool isReaded = false, long readDateTime = 0) : base(id)
        {
            DateTime = dateTime;
            Tag = tag;
            Message = message;
            ChannelNumber = channelNumber;
            EventType = eventType;
            EventCategory = eventCategory;
            IsActive = isActive;
            IsReaded = isReaded;
            ReadDateTime = readDateTime;
        }

        public AlarmData(int id, long dateTime, int tag, string message, byte channelNumber, int eventType, int eventCategory,
            bool isActive = true, bool isReaded = false, long readDateTime = 0) : base(id)
        {
            DateTime = dateTime;
            Tag = tag.ToString();
            Message = message;
            ChannelNumber = channelNumber;
            EventType = eventType;
            EventCategory = eventCategory;
            IsActive = isActive;
            IsReaded = isReaded;
            ReadDateTime = readDateTime;
        }

        /// <summary>
        /// Id is passed to the base constructor because Set does not copy it.
        /// </summary>
        public AlarmData(IAlarmData alarmData) : base(alarmData.Id)
        {
            Set(alarmData);
        }

        /// <summary>
        /// Сравнение на равенство
        /// </summary>
        /// <param name="alarmData"></param>
        /// <returns></returns>
        public bool IsEqual(IAlarmData alarmData)
        {
            // Id is not compared, and strings compare by value with ==, so two null tags or
            // messages also count as equal.
            return DateTime == alarmData.DateTime && Tag == alarmData.Tag && Message == alarmData.Message && ChannelNumber == alarmData.ChannelNumber &&
                EventType == alarmData.EventType && EventCategory == alarmData.EventCategory && IsActive == alarmData.IsActive && 
                IsReaded == alarmData.IsReaded && ReadDateTime == alarmData.ReadDateTime;
        }

        /// <summary>
        /// Установка данных
        /// </summary>
        /// <param name="alarmData"></param>
        public void Set(IAlarmData alarmData)
        {
            // Copies every column except Id, so calling Set on a stored row replaces its content
            // but keeps its key.
            DateTime = alarmData.DateTime;
            Tag = alarmData.Tag;
            Message = alarmData.Message;
            ChannelNumber = alarmData.ChannelNumber;
            EventType = alarmData.EventType;
            EventCategory = alarmData.EventCategory;
            IsActive = alarmData.IsActive;
            IsReaded = alarmData.IsReaded;
            ReadDateTime = alarmData.ReadDateTime;
        }
    }
}
