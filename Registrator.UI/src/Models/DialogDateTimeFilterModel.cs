/*
 * Carries the start and finish times, the filter type and the close handle for a date-time filter
 * dialog. MaxDayDelta is 0 unless the five-argument constructor is used. The values are public
 * fields that any holder can change after construction.
 */
using System;

namespace Registrator.UI.Models
{
    public class DialogDateTimeFilterModel
    {
        public DialogDateTimeFilterModel(DateTime startDateTime,
            DateTime finishDateTime,
            DateTimeFilterType filterType,
            IDialogClose dialogClose,
            int maxDayDelta = 0)
        {
            DialogClose = dialogClose;
            StartDateTime = startDateTime;
            FinishDateTime = finishDateTime;
            FilterType = filterType;
            MaxDayDelta = maxDayDelta;
        }

        /// <summary>
        /// A call with four arguments binds to this constructor, because it omits no optional
        /// parameter; both constructors give MaxDayDelta 0 in that case.
        /// </summary>
        public DialogDateTimeFilterModel(DateTime startDateTime,
            DateTime finishDateTime,
            DateTimeFilterType filterType,
            IDialogClose dialogClose = null)
        {
            DialogClose = dialogClose;
            StartDateTime = startDateTime;
            FinishDateTime = finishDateTime;
            FilterType = filterType;
            MaxDayDelta = 0;
        }

        public IDialogClose DialogClose { get; }
        public DateTime StartDateTime;
        public DateTime FinishDateTime;
        public DateTimeFilterType FilterType;
        public int MaxDayDelta;
    }
}
