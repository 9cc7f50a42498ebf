/*
 * Holds what a date and time dialog needs: the close callback and the date and time it starts
 * from.
 */
using System;

namespace Registrator.UI.Models.Dialog
{
    public class DateTimeDialogModel
    {
        public IDialogClose Dialog { get; set; }
        public DateTime DateTime;

        public DateTimeDialogModel(IDialogClose dialogClose, DateTime date)
        {
            Dialog = dialogClose;
            DateTime = date;
        }
    }
}
