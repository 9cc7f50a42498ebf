/*
 * Passes when the span from start to finish is at most _dayDelta whole days; 0 turns the check
 * off. Days truncates, so 3 days 23 hours passes a limit of 3.
 */
using System;
namespace Registrator.UI.Validation.Rules
{
    class DateTimeDeltaRule
    {
        private int _dayDelta;

        public DateTimeDeltaRule(int dayDelta)
        {
            this._dayDelta = dayDelta;
        }

        public bool Check(DateTime startDateTime,DateTime finishDateTime)
        {
            if (_dayDelta == 0)
                return true;

            var delta = (finishDateTime - startDateTime).Days;
            return delta <= _dayDelta;
        }

        public string ValidationMessage => "Не более "+_dayDelta+" Дней";
    }
}
