/*
 * Records one logged event as a SQLite row indexed by time, type, category and user, so queries
 * can filter on each. The value is kept as text: the string, double and int overloads all feed the
 * same fields, and the numeric ones go through ToString. The copy constructor passes the source Id
 * to the base and Set copies the rest. IsEqual leaves Id out.
 */
using SQLite;
using System;

namespace Registrator.DAL.Db.Models
{
    public class EventData : BaseData<long>, IEventData
    {
        [IndexedAttribute]
        public long DateTime { get; set; }
        public string Value { get; set; }
        [IndexedAttribute]
        public int EventType { get; set; }
        [IndexedAttribute]
        public int EventCategory { get; set; }
        public byte ChannelNumber { get; set; }
        [IndexedAttribute]
        public int UserId { get; set; }
        public string UserName { get; set; }

        public EventData() : base() {
            DateTime = 0;
        }
        /// <summary>
        /// userName defaults to an empty string, not null. An event built without a name therefore
        /// compares unequal in IsEqual to one whose UserName is null.
        /// </summary>
        public EventData(int eventType, int eventCategory, long dateTime, string value, byte channelNumber, int userId, string userName = "") :base() {
            DateTime = dateTime;
            Value = value;
            EventType = eventType;
            EventCategory = eventCategory;
            ChannelNumber = channelNumber;
            UserId = userId;
            UserName = userName;
        }

        /// <summary>
        /// double.ToString uses the current culture, so 2.5 becomes "2.5" or "2,5" depending on the
        /// machine. IsEqual later compares these strings, not numbers.
        /// </summary>
        public EventData(int eventType, int eventCategory, long dateTime, double value, byte channelNumber,int userId, string userName = ""):base() {
            DateTime = dateTime;
            Value = value.ToString();
            EventType = eventType;
            EventCategory = eventCategory;
            ChannelNumber = channelNumber;
            UserId = userId;
            UserName = userName;
        }
        /// <summary>
        /// An int value such as 7 is stored as "7". A call with an int argument binds here rather
        /// than to the double overload.
        /// </summary>
        public EventData(int eventType, int eventCategory, long dateTime, int value, byte channelNumber, int userId, string userName = "") :base() {
            DateTime = dateTime;
            Value = value.ToString();
            EventType = eventType;
            EventCategory = eventCategory;
            ChannelNumber = channelNumber;
            UserId = userId;
            UserName = userName;
        }

        public EventData(long id, int eventType, int eventCategory, long dateTime, string value, byte channelNumber, int userId, string userName = ""):base(id) {
            DateTime = dateTime;
            Value = value;
            EventType = eventType;
            EventCategory = eventCategory;
            ChannelNumber = channelNumber;
            UserId = userId;
            UserName = userName;
        }

        /// <summary>
        /// There is no id-taking int overload, so an int argument passed with an id converts
        /// implicitly to double and lands here.
        /// </summary>
        public EventData(long id, int eventType, int eventCategory, long dateTime, double value, byte channelNumber, int userId, string userName = ""):base(id) {
            DateTime = dateTime;
            Value = value.ToString();
            EventType = eventType;
            EventCategory = eventCategory;
            ChannelNumber = channelNumber;
            UserId = userId;
            UserName = userName;
        }

        public EventData(IEventData eventData):base(eventData.Id) {
            Set(eventData);
        }

        /// <summary>
        /// Because Value is compared as text, 1 stored from an int ("1") and 1.0 stored from a
        /// double ("1") match, but "1.0" passed as a string does not.
        /// </summary>
        public bool IsEqual(IEventData eventData)=>
            EventType==eventData.EventType
            &&EventCategory==eventData.EventCategory
            &&DateTime==eventData.DateTime
            && Value==eventData.Value
            && ChannelNumber==eventData.ChannelNumber
            && UserId==eventData.UserId
            && UserName==eventData.UserName;
        

        public void Set(IEventData eventData) {
            EventType = eventData.EventType;
            EventCategory = eventData.EventCategory;
            DateTime = eventData.DateTime;
            Value = eventData.Value;
            ChannelNumber = eventData.ChannelNumber;
            UserId = eventData.UserId;
            UserName = eventData.UserName;
        }

    }
}
