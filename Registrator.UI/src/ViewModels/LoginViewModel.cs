/*
 * Runs the start screen: a welcome view that, after a delay, leads either to the main page or to a
 * login form. ViewAppeared starts a 3.5 second wait. When it ends, a user who is already logged in
 * goes to the main page and anyone else sees the form. The settings button cancels the wait and
 * opens a settings dialog. Close receives that dialog's bool result, which either shows the form
 * or starts the wait again. Sign-in looks up the chosen name in the user list loaded by Initialize
 * and compares passwords. Turn-off shows a progress dialog, stops the update and USB work, then
 * asks the OS service to shut down.
 */
namespace Registrator.UI.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using MvvmCross.ViewModels;
    using Registrator.Core;
    using Registrator.Core.Service;
    using Registrator.Core.Usb;
    using Registrator.Core.Users;
    using Registrator.UI.Commands;
    using Registrator.UI.Models;
    using Registrator.UI.Models.Dialog;
    using Registrator.UI.Validation.Rules;
    using Xamarin.Essentials;

    /// <summary>
    /// Вью-модель страницы приветствия и логина.
    /// </summary>
    public class LoginViewModel : MvvmCross.ViewModels.MvxViewModel, IDialogClose
    {
        /// <summary>
        /// Resolved from the IoC container on every access instead of being injected, which keeps
        /// the constructor free of parameters.
        /// </summary>
        private ICustomNavigation _navigationService => MvvmCross.Mvx.IoCProvider.Resolve<ICustomNavigation>();

        private IUserManager _userManager => MvvmCross.Mvx.IoCProvider.Resolve<IUserManager>();

        /// <summary>
        /// Set while the settings dialog is open, so that a wait which finishes anyway does not
        /// replace the dialog with the login form or the main page.
        /// </summary>
        private bool _isClickSetting = false;
        /// <summary>
        /// Full user records behind the names in Users. Sign-in matches SelectedUser against them.
        /// </summary>
        private List<User> _coreUsers = new List<User>();
        private bool helloVisibility;
        private bool loginFormVisibility;
        /// <summary>
        /// Replaced each time a wait starts. SettingCommand cancels only the most recent one.
        /// </summary>
        private CancellationTokenSource _token;
        private MvxRelayCommand _settingCommand;
        private MvxRelayCommand _singInCommand;
        private MvxRelayCommand _turnOffCommand;

        public MvxObservableCollection<string> Users;
        public string SelectedUser;
        public ValidationObject<string> Password;

        public bool HelloVisibility
        {
            get
            {
                return helloVisibility;
            }

            set
            {
                if (helloVisibility == value)
                {
                    return;
                }

                helloVisibility = value;
                RaisePropertyChanged(() => HelloVisibility);
            }
        }

        public bool LoginFormVisibility
        {
            get
            {
                return loginFormVisibility;
            }

            set
            {
                if (loginFormVisibility == value)
                {
                    return;
                }

                loginFormVisibility = value;
                RaisePropertyChanged(() => LoginFormVisibility);
            }
        }

        /// <summary>
        /// Возвращает значение, есть ли авторизованный пользователь.
        /// </summary>
        public bool IsLogged
        {
            get { return _userManager.IsLogged; }
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        public LoginViewModel()
        {
            _coreUsers = new List<User>();
            _isClickSetting = false;

            // Показывает приветственное окно, скрывает форму логина
            HelloVisibility = true;
            LoginFormVisibility = false;
            Users = new MvxObservableCollection<string>();

            // Добавляем правило валидации для пароля
            Password = new ValidationObject<string>(true);
            Password.Validations.Add(new PasswordRule());
        }

        /// <summary>
        /// Инициализация страницы.
        /// </summary>
        public override async Task Initialize()
        {
            // The names are copied into Users for display, while the records stay in _coreUsers
            // for the password check.
            _coreUsers = _userManager.GetUsers().Select(x => x).ToList();
            Users.AddRange(_coreUsers.Select(x => x.Name));
        }

        /// <summary>
        /// Показать логин при окончании ожидания или страницу настроек.
        /// </summary>
        private void ShowLoginForm()
        {
            HelloVisibility = false;
            LoginFormVisibility = true;
        }

        /// <summary>
        /// Ждет и выполняет действия после таймаута экрана приветствия.
        /// </summary>
        /// <param name="token">Токен отмены.</param>
        private async void WaitFunct(CancellationToken token)
        {
            try
            {
                // Cancelling the token makes the delay throw, and the empty catch below ends the
                // wait quietly.
                await Task.Delay(3500, token);
                // The flag is checked as well as the token, so an opened settings dialog is not
                // pushed aside by the login form or the main page.
                if (_isClickSetting == false)
                {
                    if (IsLogged)
                    {
                        _navigationService.NavigateToMain();
                    }
                    else
                    {
                        ShowLoginForm();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Действие клавиши установки.
        /// </summary>
        public MvvmCross.Commands.IMvxCommand SettingCommand
        {
            get
            {
                return _settingCommand ?? (_settingCommand = new MvxRelayCommand(() =>
                {
                    _isClickSetting = true;
                    // Requires ViewAppeared to have run first, since _token is only created there.
                    _token.Cancel();
                    // Passes this page as the IDialogClose, so the dialog's result comes back
                    // through Close.
                    _navigationService.Navigate<DialogStartSettingViewModel, IDialogClose>(this);
                }, TimeSpan.FromSeconds(1)));
            }
        }

        /// <summary>
        /// Действие на кнопку вход.
        /// </summary>
        public MvvmCross.Commands.IMvxCommand SingInCommand
        {
            get
            {
                return _singInCommand ?? (_singInCommand = new MvxRelayCommand(() =>
                {
                    // The first user whose name equals SelectedUser is taken. If nothing is
                    // selected or no name matches, the button does nothing.
                    var selectUser = _coreUsers.FirstOrDefault(x => x.Name == SelectedUser);
                    if (selectUser != null)
                    {
                        // The password must pass PasswordRule and equal the stored one. If it does
                        // not, a message dialog is shown and the form stays.
                        if (Password.Validate() && selectUser.Password == Password.Value)
                        {
                            _userManager.SetUser(selectUser);
                            _navigationService.NavigateToMain();
                        }
                        else
                        {
                            // Неверный пароль
                            _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel("Неверный пароль"));
                        }
                    }
                }, TimeSpan.FromSeconds(1)));
            }
        }

        /// <summary>
        /// Действие на кнопку выключить устройство.
        /// </summary>
        public MvvmCross.Commands.IMvxCommand TurnOffCommand
        {
            get
            {
                return _turnOffCommand ?? (_turnOffCommand = new MvxRelayCommand(async () =>
                {
                    // The progress dialog is shown first, so the screen reports waiting while the
                    // following steps run one after another.
                    var model = new DialogProgressModel(false, "Пожалуйста, подождите...");
                    await _navigationService.Navigate<DialogProgressViewModel, DialogProgressModel>(model);
                    await MvvmCross.Mvx.IoCProvider.Resolve<IManagmentFacade>().StopUpdate();
                    var usb = MvvmCross.Mvx.IoCProvider.Resolve<IUsbFacade>();
                    usb.StopTimer();
                    // The timer is stopped before WaitSync is awaited, and the extra one second
                    // pause comes before Shutdown.
                    await usb.WaitSync();
                    await Task.Delay(1000);
                    MvvmCross.Mvx.IoCProvider.Resolve<IOsService>().Shutdown();
                }, TimeSpan.FromSeconds(1)));
            }
        }

        /// <summary>
        /// Событие отображения страницы.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Each appearance of the page gets a new token source and restarts the welcome wait.
            _token = new CancellationTokenSource();
            WaitFunct(_token.Token);
        }

        /// <summary>
        /// Событие закрытия окна настроек.
        /// </summary>
        /// <param name="result">Результат действия.</param>
        public void Close(object result)
        {
            // true from the settings dialog shows the login form at once. false goes back to the
            // welcome screen and starts a new wait.
            if (result is bool)
            {
                var needExit = (bool)result;

                // Показать логин
                if (needExit == true)
                {
                    HelloVisibility = false;
                    LoginFormVisibility = true;
                }
                else // Отображение экрана приветствия
                {
                    // The flag is cleared and a new token is made before the wait restarts,
                    // because the old token was cancelled and would end the delay at once.
                    _isClickSetting = false;
                    _token = new CancellationTokenSource();
                    WaitFunct(_token.Token);
                }
            }
        }
    }
}
