/*
 * A read-only journal entry that is handed to subscribers and built from stored event records. The
 * constructor takes category and type as stored integers and casts them to the EventCategory and
 * EventType enums, with UserAction and Info assigned in its catch blocks.
 */
using Microsoft.AppCenter.Crashes;
using System;

namespace Registrator.Core.EventLog
{
    public class EventModel
    {
        public long Id { get; }
        public string Message { get; }
        public DateTime DateTime { get; }
        public EventCategory EventCategory { get; }
        public EventType EventType { get; }
        public byte ChannelNumber { get; }
        public string UserName { get; }
        public int UserId { get; }

        /// <summary>
        /// time is stored as given, so the caller decides between the local current time and ticks
        /// read back from the database.
        /// </summary>
        public EventModel(long id, string message, DateTime time, int category, int type, byte channelNumber, string userName, int userId)
        {
            Id = id;
            Message = message;
            DateTime = time;
            ChannelNumber = channelNumber;
            UserName = userName;
            UserId = userId;

            try
            {
                EventCategory = (EventCategory)category;
            }
            catch (Exception ex)
            {
                EventCategory = EventCategory.UserAction;
                Crashes.TrackError(ex);
            }

            try
            {
                EventType = (EventType)type;
            }
            catch (Exception ex)
            {
                EventType = EventType.Info;
                Crashes.TrackError(ex);
            }
        }
    }
}
