/*
 * Bundles the start and finish values, the filter kind and a day-delta limit with an IDialogClose
 * supplied by the caller.
 */
using Registrator.UI.Models;
using System;

namespace Registrator.UI.ViewModels
{
    public class DialogDateTimeFilterModel
    {
        public IDialogClose DialogClose { get; }
        public DateTime StartDateTime;
        public DateTime FinishDateTime;
        public DateTimeFilterType FilterType;
        public int MaxDayDelta;

        /// <summary>
        /// Reached only when maxDayDelta is passed explicitly, because C# binds a four-argument
        /// call to the overload below, which needs no default filled in.
        /// </summary>
        public DialogDateTimeFilterModel(DateTime startDateTime, DateTime finishDateTime, DateTimeFilterType filterType, IDialogClose dialogClose, int maxDayDelta = 0)
        {
            DialogClose = dialogClose;
            StartDateTime = startDateTime;
            FinishDateTime = finishDateTime;
            FilterType = filterType;
            MaxDayDelta = maxDayDelta;
        }

        /// <summary>
        /// Same result as the five-argument constructor with maxDayDelta left at 0.
        /// </summary>
        public DialogDateTimeFilterModel(DateTime startDateTime, DateTime finishDateTime, DateTimeFilterType filterType, IDialogClose dialogClose)
        {
            DialogClose = dialogClose;
            StartDateTime = startDateTime;
            FinishDateTime = finishDateTime;
            FilterType = filterType;
            MaxDayDelta = 0;
        }

    }

    public enum DateTimeFilterType
    {
        Date,
        Time,
        DateTime
    }
}
