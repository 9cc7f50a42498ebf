/*
 * Picker dialog that holds a date and a time of day separately. Both are seeded from the incoming
 * DateTimeDialogModel. On save it joins them into one DateTime, hands it to the caller's
 * IDialogClose, and closes.
 */
using System;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;

namespace Registrator.UI.ViewModels
{
    public class DialogDateTimeViewModel : MvxViewModel<DateTimeDialogModel>
    {
        private readonly ICustomNavigation _navigationService;
        private DateTime _date;
        private TimeSpan _time;
        private IDialogClose _close;
        private MvxRelayCommand _saveCommand;
        private MvxRelayCommand _cancelCommand;

        /// <summary>
        /// Only the year, month and day of this value are used when saving; Time supplies the rest.
        /// </summary>
        public DateTime Date
        {
            get => _date;
            set
            {
                if (DateTime.Equals(_date, value)) return;
                this._date = value;
                this.RaisePropertyChanged(() => SaveCommand);
                this.RaisePropertyChanged(() => Date);
            }
        }

        public TimeSpan Time
        {
            get => _time;
            set
            {
                if (TimeSpan.Equals(_time, value)) return;
                this._time = value;
                this.RaisePropertyChanged(() => SaveCommand);
                this.RaisePropertyChanged(() => Time);
            }
        }


        public DialogDateTimeViewModel(ICustomNavigation navigationService)
        {
            _navigationService = navigationService;
        }

        public override void Prepare(DateTimeDialogModel parameter)
        {
            Date = parameter.DateTime;
            Time = parameter.DateTime.TimeOfDay;
            // The dialog that receives the picked value on save.
            _close = parameter.Dialog;
        }

        /// <summary>
        /// Created once on first access and cached in _saveCommand.
        /// </summary>
        public IMvxCommand SaveCommand =>
            _saveCommand ?? (_saveCommand = new MvxRelayCommand(() =>
                {
                    // Milliseconds are dropped because only hours, minutes and seconds are taken;
                    // for example, a Time of 14:30:15.750 yields 14:30:15 on the chosen day.
                    var result = new DateTime(Date.Year, Date.Month, Date.Day,
                        Time.Hours, Time.Minutes, Time.Seconds);
                    // The result is delivered before navigation closes this dialog.
                    _close.Close(result);
                    _navigationService.Close(this);
                },
                TimeSpan.FromSeconds(1)
            ));

        /// <summary>
        /// Cancelling closes without calling _close, so the caller gets no result from this path.
        /// </summary>
        public IMvxCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new MvxRelayCommand(() =>
                {
                    _navigationService.Close(this);
                },
                TimeSpan.FromSeconds(1)
            ));
    }
}
