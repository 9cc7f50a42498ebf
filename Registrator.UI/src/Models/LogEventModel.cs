/*
 * Display model of one event-log entry, built from a core EventModel or copied from another
 * LogEventModel with the same or a new Number. Every constructor sets IsActive to false, so copies
 * never carry the active flag over. The Compare methods match entries on time and message alone.
 */
using Registrator.Core;
using Registrator.Core.EventLog;
using System;

namespace Registrator.UI.Models
{
    public class LogEventModel
    {
        public int Id { get; }
        public long Number { get; }
        public DateTime Date { get; }
        public string Message { get; }

        /// <summary>
        /// The only property that can be set after construction.
        /// </summary>
        public bool IsActive { get; set; }

        public EventCategory EventCategory { get; }
        public EventType EventType { get; }
        public byte ChannelNumber { get; }
        public string UserName { get; }
        public int UserId { get; }

        public LogEventModel(long number, EventModel coreModel)
        {
            Number = number;
            this.Date = coreModel.DateTime;
            this.Message = coreModel.Message;
            IsActive = false;
            this.EventCategory = coreModel.EventCategory;
            this.EventType = coreModel.EventType;
            this.ChannelNumber = coreModel.ChannelNumber;
            this.UserName = coreModel.UserName;
            this.UserId = coreModel.UserId;
        }

        public LogEventModel(LogEventModel model)
        {
            Number = model.Number;
            this.Date = model.Date;
            this.Message = model.Message;
            IsActive = false;
            this.EventCategory = model.EventCategory;
            this.EventType = model.EventType;
            this.ChannelNumber = model.ChannelNumber;
            this.UserName = model.UserName;
            this.UserId = model.UserId;
        }

        /// <summary>
        /// Copies every field except Number, which comes from the argument.
        /// </summary>
        public LogEventModel(long number, LogEventModel model)
        {
            Number = number;
            this.Date = model.Date;
            this.Message = model.Message;
            IsActive = false;
            this.EventCategory = model.EventCategory;
            this.EventType = model.EventType;
            this.ChannelNumber = model.ChannelNumber;
            this.UserName = model.UserName;
            this.UserId = model.UserId;
        }

        /// <summary>
        /// Only Date and Message are compared; category, type, channel and user are ignored, so two
        /// entries with the same instant and text count as equal. DateTime.Equals compares ticks,
        /// and string == is ordinal and case-sensitive.
        /// </summary>
        public bool Compare(EventModel coreModel)
        {
            return Date.Equals(coreModel.DateTime) && Message == coreModel.Message;
        }
        /// <summary>
        /// An AlarmModel is matched the same way, so an alarm and a log entry count as equal when
        /// their time and message agree.
        /// </summary>
        public bool Compare(AlarmModel coreModel)
        {
            return Date.Equals(coreModel.DateTime) && Message == coreModel.Message;
        }

        public bool Compare(LogEventModel model)
        {
            return Date.Equals(model.Date) && Message == model.Message;
        }
    }
}
