/*
 * Describes one alarm-related message whose Type tells the receiver which payload property to
 * read. Each constructor fills one payload and sets Type. The other properties keep their
 * defaults: null for references and 0 for counts.
 */
using Registrator.UI.Models.Dialog;
using System;
using System.Collections.Generic;

namespace Registrator.UI.Interactions
{
    public class NewAlarmInteraction
    {
        public NewAlarmInteraction(List<DialogAlarmModel> list)
        {
            List = list;
            Type = NewAlarmType.Multi;
        }

        public NewAlarmInteraction(DialogAlarmModel model)
        {
            Singe = model;
            Type = NewAlarmType.Single;
        }
        /// <summary>
        /// Only this constructor can yield Active or DeActive, since the caller supplies the type.
        /// </summary>
        public NewAlarmInteraction(DialogAlarmModel model, NewAlarmType type)
        {
            Singe = model;
            Type = type;
        }

        /// <summary>
        /// needDelete decides what count means: (5, true) gives Delete with DeleteItems 5, and (5,
        /// false) gives Notification with NitrificationCount 5.
        /// </summary>
        public NewAlarmInteraction(int count, bool needDelete)
        {
            if (needDelete == true)
            {
                DeleteItems = count;
                Type = NewAlarmType.Delete;
                return;
            }
            NitrificationCount = count;
            Type = NewAlarmType.Notification;
        }

        public NewAlarmType Type { get; }
        public List<DialogAlarmModel> List { get; }
        public DialogAlarmModel Singe { get; }

        public int NitrificationCount { get; }
        public int DeleteItems { get; }

        public enum NewAlarmType
        {
            Single,
            Notification,
            Multi,
            Delete,
            Active,
            DeActive
        }
    }
}
