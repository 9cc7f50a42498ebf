/*
 * Holds the options for a USB extract that cannot be changed after construction: whether a period
 * is used, and its begin and end dates.
 */
using System;

namespace Registrator.UI.Models.Dialog
{
    public class DialogExtractUsbModel
    {
        public bool PeriodEnable { get; }

        public DateTime BeginDate { get; }

        public DateTime EndDate { get; }

        public DialogExtractUsbModel(bool periodEnable, DateTime beginDate, DateTime endDate)
        {
            PeriodEnable = periodEnable;
            BeginDate = beginDate;
            EndDate = endDate;
        }
    }
}
