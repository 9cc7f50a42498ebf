/*
 * Passes only when the start is strictly earlier than the finish; equal dates fail.
 */
using System;
namespace Registrator.UI.Validation.Rules
{
    class DateTimeNormalIntervalRule
    {
        public bool Check(DateTime startDateTime, DateTime finishDateTime)
        {
            return startDateTime < finishDateTime;
        }

        public string ValidationMessage => "Неверный диапазон дат";
    }
}
