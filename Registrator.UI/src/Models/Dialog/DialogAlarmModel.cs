/*
 * Copies an alarm's Id, time and message from the core AlarmModel into a dialog row, with an
 * IsActive flag the dialog can change.
 */
using Registrator.Core;
using System;

namespace Registrator.UI.Models.Dialog
{
    public class DialogAlarmModel
    {
        public long Id { get; }

        public DateTime DateTime { get; }

        public string Message { get; }

        public bool IsActive { get; set; }

        public DialogAlarmModel(AlarmModel coreAlarmModel, bool isActive = false)
        {
            Id = coreAlarmModel.Id;
            DateTime = coreAlarmModel.DateTime;
            Message = coreAlarmModel.Message;
            IsActive = isActive;
        }

        /// <summary>
        /// Matches on DateTime and Message only; two alarms with different Ids but the same time
        /// and message count as equal.
        /// </summary>
        public bool Compare(DialogAlarmModel model)
        {
            return DateTime == model.DateTime && Message == model.Message;
        }

        public bool Compare(AlarmModel model)
        {
            return DateTime == model.DateTime && Message == model.Message;
        }
    }
}
