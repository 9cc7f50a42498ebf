/*
 * Dialog for resetting the admin password, unlocked by a key that is checked against the last five
 * characters of the device's factory number. Prepare stores the caller's IDialogClose. Back closes
 * this dialog and reports false to that caller. Reset validates the key first, then both password
 * fields, and only then stores the new password and opens the main screen. Each failure is shown
 * in a separate message dialog.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Registrator.Core.Settings;
using Registrator.Core.Users;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using Registrator.UI.Validation.Rules;
using System;

namespace Registrator.UI.ViewModels
{
    public class DialogResetAdminPasswordViewModel : MvxViewModel<IDialogClose>
    {
        private readonly ICustomNavigation _navigationService;
        private readonly IUserManager _userManager;
        private IDialogClose _dialogClose;

        public ValidationObject<string> Key;
        public ValidationObject<string> Password;
        public ValidationObject<string> RepeatPassword;
        public DialogResetAdminPasswordViewModel(ICustomNavigation navigationService, IUserManager userManager)
        {
            // FactoryNumber is read when the view model is built and must have at least five
            // characters, or the Substring below throws.
            var factoryNumber = Mvx.IoCProvider.Resolve<ISystemSettings>().FactoryNumber;

            _navigationService = navigationService;
            _userManager = userManager;
            Key = new ValidationObject<string>(true);
            // Only the tail of the factory number is passed to the rule. For example, "RG-2041187"
            // gives "41187".
            Key.Validations.Add(new SerialKeyRule(factoryNumber.Substring(factoryNumber.Length - 5)));
            Password = new ValidationObject<string>(true);
            Password.Validations.Add(new PasswordRule());
            RepeatPassword = new ValidationObject<string>(true);
            // The rule receives the Password object itself rather than a copy of its value, which
            // is why Password is created first.
            RepeatPassword.Validations.Add(new RepeatPasswordRule(Password));

        }
        public override void Prepare(IDialogClose parameter)
        {
            _dialogClose = parameter;
        }

        private void ShowError(string msg)
        {
            _ = _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel(msg));
        }

        private MvxRelayCommand _resetCommand;
        public IMvxCommand ResetCommand
        {
            get
            {
                return _resetCommand ?? (_resetCommand = new MvxRelayCommand(() =>
                {
                    // The key is checked before the passwords, so a wrong key gets its own message
                    // and the password fields are not validated at all.
                    if (!Key.Validate())
                    {
                        ShowError("Неверный код");
                        return;
                    }

                    // && short-circuits: RepeatPassword is validated only when Password passes.
                    if (Password.Validate() && RepeatPassword.Validate())
                    {
                        _userManager.ResetAdminPassword(Password.Value);
                        _ = _navigationService.Navigate<MainViewModel>();
                    }
                    else
                    {
                        ShowError("Не все поля заполнены корректно");
                    }
                }, TimeSpan.FromSeconds(2)));
            }
        }

        private MvxRelayCommand _backCommand;
        public IMvxCommand BackCommand
        {
            get
            {
                return _backCommand ?? (_backCommand = new MvxRelayCommand(() =>
                {
                    _ = _navigationService.Close(this);
                    // _dialogClose is set only in Prepare, so this relies on Prepare having run.
                    _dialogClose.Close(false);
                }, TimeSpan.FromSeconds(1)));
            }
        }
    }
}
