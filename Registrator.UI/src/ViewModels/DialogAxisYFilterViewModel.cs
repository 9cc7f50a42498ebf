/*
 * Holds the enable flag and the two Y limits for the axis dialog, and reruns Validate on every
 * setter change, which sets ErrorText and ErrorVisibility; SaveButtonEnabled is derived from
 * ErrorVisibility. Prepare must run first, since it supplies the close target that Save calls.
 * Save sends a new model with the current values to that target and then closes the dialog, while
 * Cancel only closes it.
 */
using MvvmCross.ViewModels;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using System;

namespace Registrator.UI.ViewModels
{
    /// <summary>
    /// Dialog for fixed Y-axis limits. Save is enabled only while MinY is less than MaxY.
    /// </summary>
    public class DialogAxisYFilterViewModel : MvxViewModel<DialogAxisYFilterModel>
    {
        private readonly ICustomNavigation _navigationService;
        /// <summary>
        /// Set only in Prepare and dereferenced by SaveFilterCommand, so Save depends on Prepare
        /// having passed a close target.
        /// </summary>
        private IDialogClose _dialogClose;

        private bool _isEnabled;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled == value)
                    return;

                _isEnabled = value;
                RaisePropertyChanged(() => IsDisabled);
                RaisePropertyChanged(() => IsEnabled);
                RaisePropertyChanged(() => IsDisabled);
                // Validate ignores IsEnabled, so a MinY at or above MaxY keeps Save disabled even
                // while the limits are switched off.
                Validate();
            }
        }
        public bool IsDisabled => !_isEnabled;

        private double _minY;
        public double MinY
        {
            get { return _minY; }
            set
            {
                // Exact double comparison: typing the same value again does not rerun Validate.
                if (_minY == value)
                    return;

                _minY = value;
                RaisePropertyChanged(() => MinY);
                RaisePropertyChanged(() => MinY);
                Validate();
            }
        }

        private double _maxY;
        public double MaxY
        {
            get { return _maxY; }
            set
            {
                if (_maxY == value)
                    return;

                _maxY = value;
                RaisePropertyChanged(() => MaxY);
                RaisePropertyChanged(() => MaxY);
                Validate();
            }
        }

        private string _errorText;
        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                if (string.Equals(_errorText, value, StringComparison.Ordinal))
                    return;

                _errorText = value;
                RaisePropertyChanged(() => ErrorText);
            }
        }

        private bool _errorVisibility;
        public bool ErrorVisibility
        {
            get { return _errorVisibility; }
            set
            {
                if (_errorVisibility == value)
                    return;

                _errorVisibility = value;
                RaisePropertyChanged(() => SaveButtonEnabled);
                RaisePropertyChanged(() => ErrorVisibility);
            }
        }

        /// <summary>
        /// It has no setter of its own, so the ErrorVisibility setter raises its change notice.
        /// </summary>
        public bool SaveButtonEnabled => !ErrorVisibility;


        public DialogAxisYFilterViewModel(ICustomNavigation navigationService)
        {
            _navigationService = navigationService;
            // The field already defaults to false, so the setter returns early here and raises no
            // notifications.
            ErrorVisibility = false;
        }

        /// <summary>
        /// Prepare writes the backing fields directly, so no change notifications are raised and
        /// Validate does not run; a passed-in MinY &gt;= MaxY is not flagged until a value changes.
        /// </summary>
        public override void Prepare(DialogAxisYFilterModel parameter)
        {
            _isEnabled = parameter.IsEnabled;
            _minY = parameter.MinY;
            _maxY = parameter.MaxY;
            _dialogClose = parameter.DialogClose;
        }

        private void Validate()
        {
            // Equal limits count as invalid too: MinY 5 with MaxY 5 shows the error.
            if (MinY >= MaxY)
            {
                ShowError("Неверный диапазон значений");
                return;
            }

            ErrorVisibility = false;
            // The error is cleared to an empty string, not null, so a bound label shows nothing
            // rather than a null value.
            ErrorText = "";
            RaisePropertyChanged(() => ErrorText);
            RaisePropertyChanged(() => ErrorVisibility);
            RaisePropertyChanged(() => SaveButtonEnabled);
        }

        private void ShowError(string msg)
        {
            ErrorText = msg;
            ErrorVisibility = true;

            RaisePropertyChanged(() => ErrorText);
            RaisePropertyChanged(() => ErrorVisibility);
            RaisePropertyChanged(() => SaveButtonEnabled);
        }

        public void SaveFilterCommand()
        {
            // A null close target is passed, since the result is only read for its values.
            _dialogClose.Close(new DialogAxisYFilterModel(IsEnabled, MinY, MaxY, null));
            // The target's Close runs before this dialog is closed; an async target such as the
            // channel screen may still be working when the dialog goes.
            _navigationService.Close(this);
        } 

        public void CancelFilterCommand()
        {
            // The close target is not called, so the opener's settings and chart keep their
            // previous Y limits.
            _navigationService.Close(this);

        }
    }
}
