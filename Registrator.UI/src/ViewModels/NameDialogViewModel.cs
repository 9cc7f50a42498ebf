/*
 * Runs a modal dialog that edits one name and returns it to a caller-supplied callback. Prepare
 * must run first: it stores the callback, loads the initial name, picks which label is visible for
 * a device or file name, and validates immediately. SaveCommand re-validates and, only when both
 * rules added in the constructor pass, hands the name to the callback and then closes.
 * CancelCommand closes without calling the callback.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;
using Registrator.UI.Validation.Rules;

namespace Registrator.UI.ViewModels
{
    public class NameDialogViewModel : MvxViewModel<NameDialogModel>
    {
        private readonly ICustomNavigation _navigationService;
        /// <summary>
        /// Set only in Prepare, so SaveCommand before Prepare would dereference null.
        /// </summary>
        private IDialogClose _dialogClose;
        private ValidationObject<string> _name;
        private bool _deviceNameVisibility;
        private bool _fileNameVisibility;

        public ValidationObject<string> Name
        {
            get { return _name; }
            set
            {
                if (Equals(_name, value))
                {
                    return;
                }

                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public bool DeviceNameVisibility
        {
            get { return _deviceNameVisibility; }
            set
            {
                if (_deviceNameVisibility == value)
                {
                    return;
                }

                _deviceNameVisibility = value;
                RaisePropertyChanged(() => DeviceNameVisibility);
            }
        }

        public bool FileNameVisibility
        {
            get { return _fileNameVisibility; }
            set
            {
                if (_fileNameVisibility == value)
                {
                    return;
                }

                _fileNameVisibility = value;
                RaisePropertyChanged(() => FileNameVisibility);
            }
        }

        public NameDialogViewModel(ICustomNavigation navigationService)
        {
            _navigationService = navigationService;
            // Both rules are attached once here and run on every Validate call.
            Name = new ValidationObject<string>(true);
            Name.Validations.Add(new ZeroNameRule());
            Name.Validations.Add(new Length40Rule());
        }

        public void SaveCommand()
        {
            if (Name.Validate())
            {
                // The callback receives the value before the dialog closes; an invalid name keeps
                // the dialog open with nothing returned.
                _dialogClose.Close(Name.Value);
                _navigationService.Close(this);
            }
        }

        public void CancelCommand()
        {
            // Closing without calling _dialogClose leaves the caller without a name.
            _navigationService.Close(this);
        }

        public override void Prepare(NameDialogModel parameter)
        {
            _dialogClose = parameter.DialogClose;
            Name.Value = parameter.Name;

            // Any other DialogType leaves both flags at their previous values, false for a new
            // instance.
            switch (parameter.DialogType)
            {
                case NameDialogModel.NameDialogType.Device:
                    DeviceNameVisibility = true;
                    FileNameVisibility = false;
                    break;
                case NameDialogModel.NameDialogType.File:
                    DeviceNameVisibility = false;
                    FileNameVisibility = true;
                    break;
            }
            // Проверка на пустое имя
            Name.Validate();
        }
    }
}
