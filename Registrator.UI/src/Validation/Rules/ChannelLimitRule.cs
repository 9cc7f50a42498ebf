/*
 * Checks that the editable channel limits stand in strictly ascending order AlarmMin, WarningMin,
 * WarningMax, AlarmMax; the value passed to Check is ignored and non-editable limits are skipped.
 * The collected limits are sorted and must hold no exact duplicates, then each sorted entry must
 * match the entry at the same position in the original order.
 */
using System.Collections.Generic;
using System.Linq;
using Jalmenex.Base.Extensions;

namespace Registrator.UI.Validation.Rules
{
    
    public class ChannelLimitRule : IValidationRule<double>
    {
        public string ValidationMessage => "Недопустимое значение";

        public ValidationObject<double> AlarmMax { get; set; }
        public ValidationObject<double> WarningMax { get; set; }
        public ValidationObject<double> WarningMin { get; set; }
        public ValidationObject<double> AlarmMin { get; set; }

        public ChannelLimitRule(ValidationObject<double> alarmMax, ValidationObject<double> warningMax,
            ValidationObject<double> warningMin, ValidationObject<double> alarmMin)
        {
            AlarmMax = alarmMax;
            WarningMax = warningMax;
            WarningMin = warningMin;
            AlarmMin = alarmMin;
        }

        public bool Check(double value)
        {
            var values = new List<double>();
            if (AlarmMin.IsEditable)
                values.Add(AlarmMin.Value);
            if (WarningMin.IsEditable)
                values.Add(WarningMin.Value);
            if (WarningMax.IsEditable)
                values.Add(WarningMax.Value);
            if (AlarmMax.IsEditable)
                values.Add(AlarmMax.Value);

            // Example: limits 0, 10, 90, 100 sort to the same list and pass; 0, 10, 5, 100 sort to
            // 0, 5, 10, 100, so index 1 differs and Check fails.
            var sortedList = values.OrderBy(x => x).ToList();
            if (sortedList.Distinct().Count() != sortedList.Count)
                return false;
            
            for (var i = 0; i < sortedList.Count; i++)
            {
                if (sortedList[i].IsNotEqual(values[i], 0.0000001))
                    return false;
            }
            return true;
        }
    }
}
