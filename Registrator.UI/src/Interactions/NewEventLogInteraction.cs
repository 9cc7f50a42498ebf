/*
 * Describes one event-log message. EventType names the change and decides which of EventModel,
 * EventList or RemoveBottom is filled, while the others stay null or 0. Each constructor sets a
 * single combination of type and payload.
 */
using Registrator.UI.Models;
using System;
using System.Collections.Generic;

namespace Registrator.UI.Interactions
{
    public class NewEventLogInteraction
    {
        public NewEventLogInteraction(LogEventModel eventModel)
        {
            EventModel = eventModel;
            EventType = NewEventType.Single;
        }
        /// <summary>
        /// Only this constructor reaches Deactive or Active, or pairs any other type with a single
        /// model.
        /// </summary>
        public NewEventLogInteraction(LogEventModel eventModel, NewEventType eventType)
        {
            EventModel = eventModel;
            EventType = eventType;
        }

        /// <summary>
        /// A reload of false yields Multiply and true yields Reload; both carry the list in
        /// EventList.
        /// </summary>
        public NewEventLogInteraction(List<LogEventModel> eventList, bool reload = false)
        {
            EventList = eventList;
            EventType = reload ? NewEventType.Reload : NewEventType.Multiply;
        }
        public NewEventLogInteraction(int removeBottom)
        {
            RemoveBottom = removeBottom;
            EventType = NewEventType.Remove;
        }

        /// <summary>
        /// Carries no payload; only EventType is set.
        /// </summary>
        public NewEventLogInteraction(bool hideFloatButton)
        {
            EventType = NewEventType.HideFloatButton;
        }
        
        public LogEventModel EventModel { get; }
        public List<LogEventModel> EventList { get; }
        public NewEventType EventType { get; }
        public int RemoveBottom { get; }

        public enum NewEventType
        {
            Single,
            Multiply,
            Reload,
            Remove,
            Deactive,
            Active,
            HideFloatButton
        }
    }
}
