/*
 * Wraps a DataRateEnum member for a spinner and shows it as its numeric value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Registrator.UI.Models.Spinner
{
    public class SpinnerDataRate
    {
        public DataRateEnum DataRateEnum;

        public SpinnerDataRate(DataRateEnum dataRateEnum)
        {
            DataRateEnum = dataRateEnum;
        }

        public override string ToString()
        {
            // The "D" format gives the member's underlying number as decimal text, not its name.
            return DataRateEnum.ToString("D");
        }

        public static List<SpinnerDataRate> GetDataRateList()
        {
            // Builds one wrapper per enum member, in the order Enum.GetValues returns them.
            return Enum.GetValues(typeof(DataRateEnum)).Cast<DataRateEnum>()
                       .Select(x => new SpinnerDataRate(x))
                       .ToList();
        }
    }
}
