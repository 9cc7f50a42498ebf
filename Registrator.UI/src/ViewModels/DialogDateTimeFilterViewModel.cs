/*
 * Edits a start/finish range for a filter, shows it as text in a format chosen by the filter type,
 * and checks it against an interval rule and a day-delta rule. Prepare copies the dates and type
 * from the incoming model, installs a delta rule built from its MaxDayDelta, and validates.
 * Choosing a bound opens DialogDateTimeViewModel with this object as its IDialogClose. The picked
 * value then comes back through Close(object), where the two "changing" flags decide which bound
 * it replaces. Save passes a new model with the range and type to the caller's IDialogClose, then
 * closes; Cancel only closes.
 */
using System;
using System.Linq.Expressions;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;
using Registrator.UI.Validation.Rules;

namespace Registrator.UI.ViewModels
{
    public class DialogDateTimeFilterViewModel : MvxViewModel<DialogDateTimeFilterModel>, IDialogClose
    {
        private readonly ICustomNavigation _navigationService;
        /// <summary>
        /// Receiver of the saved range, taken from the model in Prepare; SaveFilterCommand depends
        /// on it having been set.
        /// </summary>
        private IDialogClose _dialogClose;
        private DateTime _startDate;
        private DateTime _finishDate;
        private DateTimeFilterType _dateTimeType;
        /// <summary>
        /// Not readonly because Prepare replaces it; until then it is built with a delta of 0.
        /// </summary>
        private DateTimeDeltaRule _timeDeltaRule;
        private readonly DateTimeNormalIntervalRule _timeNormalIntervalRule;

        private string _errorText;
        private bool _errorVisibility;

        /// <summary>
        /// Record which bound a pending picker dialog is editing; set by
        /// OpenSelectStartDate/OpenSelectFinishDate and cleared when Close(object) receives the
        /// result.
        /// </summary>
        private bool _beginDateChanging;
        private bool _endDateChanging;

        public DateTime StartDate
        {
            get => _startDate;
            set
            {
                // An equal value changes nothing and skips validation, so re-picking the same
                // moment does not re-raise errors.
                if (DateTime.Equals(_startDate, value))
                    return;

                var validDate =
                    new DateTime(value.Year, value.Month, value.Day, 0, 0, 0);

                // The stored value keeps whatever time of day was picked.
                _startDate = value;

                RaisePropertyChanged(() => TextStartDate);
                RaisePropertyChanged(() => StartDate);
                RaisePropertyChanged(() => TextStartDate);
                RaisePropertyChanged(() => TextStartDate);

                // Every change revalidates; during Prepare this runs while the delta rule still
                // holds its initial 0-day delta.
                Validate();
            }
        }

        public DateTime FinishDate
        {
            get => _finishDate;
            set
            {
                if (DateTime.Equals(_finishDate, value))
                    return;
                var validDate =
                    new DateTime(value.Year, value.Month, value.Day, 23, 59, 59);

                _finishDate = value;

                RaisePropertyChanged(() => TextFinishDate);
                RaisePropertyChanged(() => FinishDate);
                RaisePropertyChanged(() => FinishDate);
                RaisePropertyChanged(() => TextFinishDate);

                Validate();
            }
        }

        /// <summary>
        /// The format follows DateTimeType: Time shows only hours and minutes, Date only day, month
        /// and year, and DateTime both; any other value falls back to the date-only form.
        /// </summary>
        public string TextStartDate
        {
            get
            {
                switch (DateTimeType)
                {
                    case DateTimeFilterType.Time:
                        return StartDate.ToString("HH:mm");
                    case DateTimeFilterType.Date:
                        return StartDate.ToString("dd.MM.yyyy");
                    case DateTimeFilterType.DateTime:
                        return StartDate.ToString("dd.MM.yyyy HH:mm");
                    default:
                        return StartDate.ToString("dd.MM.yyyy");
                }
            }
        }

        public string TextFinishDate
        {
            get
            {
                switch (DateTimeType)
                {
                    case DateTimeFilterType.Time:
                        return FinishDate.ToString("HH:mm");
                    case DateTimeFilterType.Date:
                        return FinishDate.ToString("dd.MM.yyyy");
                    case DateTimeFilterType.DateTime:
                        return FinishDate.ToString("dd.MM.yyyy HH:mm");
                    default:
                        return FinishDate.ToString("dd.MM.yyyy");
                }
            }
        }

        /// <summary>
        /// Both text properties depend on the type, so they are raised along with it.
        /// </summary>
        public DateTimeFilterType DateTimeType
        {
            get => _dateTimeType;
            set
            {
                if (_dateTimeType == value)
                    return;

                _dateTimeType = value;

                RaisePropertyChanged(() => TextStartDate);
                RaisePropertyChanged(() => TextFinishDate);
                RaisePropertyChanged(() => DateTimeType);
            }
        }

        public string ErrorText
        {
            get => _errorText;
            set
            {
                if (string.Equals(_errorText, value, StringComparison.Ordinal))
                    return;

                _errorText = value;
                RaisePropertyChanged(() => ErrorText);
            }
        }

        /// <summary>
        /// SaveButtonVisibility is derived from this flag, so its change is raised here too.
        /// </summary>
        public bool ErrorVisibility
        {
            get => _errorVisibility;
            set
            {
                if (_errorVisibility == value)
                    return;
                _errorVisibility = value;
                RaisePropertyChanged(() => SaveButtonVisibility);
                RaisePropertyChanged(() => ErrorVisibility);
            }
        }

        /// <summary>
        /// The save button is shown exactly when no validation error is visible.
        /// </summary>
        public bool SaveButtonVisibility => !ErrorVisibility;

        public DialogDateTimeFilterViewModel(ICustomNavigation navigationService)
        {
            _navigationService = navigationService;
            ErrorVisibility = false;
            _timeDeltaRule = new DateTimeDeltaRule(0);
            _timeNormalIntervalRule = new DateTimeNormalIntervalRule();
        }

        public override void Prepare(DialogDateTimeFilterModel parameter)
        {
            // Each of these assignments runs Validate through the property setters, before the
            // real delta rule is in place.
            StartDate = parameter.StartDateTime;
            FinishDate = parameter.FinishDateTime;
            _dialogClose = parameter.DialogClose;
            DateTimeType = parameter.FilterType;
            // The delta rule is replaced last and the range is revalidated with it.
            _timeDeltaRule = new DateTimeDeltaRule(parameter.MaxDayDelta);
            Validate();
        }

        private void Validate()
        {
            // The interval rule is checked first, and the delta rule only when it passes, so the
            // message shown comes from the first rule that fails.
            if (_timeNormalIntervalRule.Check(StartDate, FinishDate))
            {
                if (_timeDeltaRule.Check(StartDate, FinishDate))
                {
                    // Clearing the error makes SaveButtonVisibility true again.
                    ErrorVisibility = false;
                    ErrorText = "";
                    RaisePropertyChanged(() => ErrorText);
                    RaisePropertyChanged(() => ErrorVisibility);
                    RaisePropertyChanged(() => SaveButtonVisibility);
                }
                else
                {
                    ShowError(_timeDeltaRule.ValidationMessage);
                }
            }
            else
            {
                ShowError(_timeNormalIntervalRule.ValidationMessage);
            }
        }

        /// <summary>
        /// Setting ErrorVisibility to true also hides the save button through SaveButtonVisibility.
        /// </summary>
        private void ShowError(string msg)
        {
            ErrorText = msg;
            ErrorVisibility = true;
            RaisePropertyChanged(() => ErrorText);
            RaisePropertyChanged(() => ErrorVisibility);
            RaisePropertyChanged(() => SaveButtonVisibility);
        }

        public void SaveFilterCommand()
        {
            // The caller receives a fresh model built from the current bounds and type before this
            // dialog closes.
            _dialogClose.Close(new DialogDateTimeFilterModel(StartDate, FinishDate, DateTimeType));
            _navigationService.Close(this);
        }

        public void CancelFilterCommand()
        {
            _navigationService.Close(this);
        }

        public void OpenSelectStartDate()
        {
            // The flag must be set before navigating, because the picker's result arrives later
            // through Close(object).
            _beginDateChanging = true;
            // Passing this as the dialog target routes the picker's result back to Close(object).
            _navigationService.Navigate<DialogDateTimeViewModel, DateTimeDialogModel>(
                new DateTimeDialogModel(this, StartDate));
        }

        public void OpenSelectFinishDate()
        {
            _endDateChanging = true;
            _navigationService.Navigate<DialogDateTimeViewModel, DateTimeDialogModel>(
                new DateTimeDialogModel(this, FinishDate));
        }

        /// <summary>
        /// A DateTime result replaces whichever bound has its flag set and clears that flag. Any
        /// other result clears both flags and leaves the dates unchanged.
        /// </summary>
        public void Close(object result)
        {
            if (result is DateTime dt)
            {
                if (_beginDateChanging)
                {
                    _beginDateChanging = false;
                    StartDate = dt;
                }

                if (_endDateChanging)
                {
                    _endDateChanging = false;
                    FinishDate = dt;
                }
            }
            else
            {
                _beginDateChanging = false;
                _endDateChanging = false;
            }
        }
    }
}
