/*
 * Backs the screen for adding a user or editing one, depending on whether Prepare receives a user
 * or null. Name, password and repeat-password fields are ValidationObjects with their own rules,
 * and four boolean flags mirror the user's permissions. SaveCommand validates, turns the flags
 * back into a permission list, calls the user manager's AddUser or EditUser and returns to the
 * user list; failures open a message dialog. DeleteCommand asks for confirmation first and logs
 * out when the logged-in user deletes their own account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Registrator.Core.Users;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using Registrator.UI.Models.Dialog;
using Registrator.UI.Validation.Rules;

namespace Registrator.UI.ViewModels
{
    public class UserEditViewModel : MvxViewModel<User>, IToolbar, IButtonCommands
    {
        private readonly ICustomNavigation _navigationService;
        private readonly IUserManager _userManager;
        /// <summary>
        /// Id of the user being edited; set only in edit mode and used by EditUser and DeleteUser.
        /// </summary>
        private int _idUser;
        /// <summary>
        /// Password loaded in edit mode; Validate skips the password rules while the field still
        /// equals it. Stays null in add mode.
        /// </summary>
        private string _oldPassword;
        private ValidationObject<string> _name;

        /// <summary>
        /// Besides Name, the setter raises SaveCommand so bindings re-read the command whenever the
        /// field object is replaced.
        /// </summary>
        public ValidationObject<string> Name

        {
            get => _name;
            set
            {
                if (Equals(_name, value))
                    return;

                _name = value;
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => Name);
            }
        }

        private ValidationObject<string> _password;

        public ValidationObject<string> Password

        {
            get => _password;
            set
            {
                if (Equals(_password, value))
                    return;

                _password = value;
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => Password);
            }
        }

        private ValidationObject<string> _repeatPassword;

        public ValidationObject<string> RepeatPassword

        {
            get => _repeatPassword;
            set
            {
                if (Equals(_repeatPassword, value))
                    return;

                _repeatPassword = value;
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => RepeatPassword);
            }
        }

        /// <summary>
        /// Maps to Permission.UserManagment in GetPermissionList and SetPermissions.
        /// </summary>
        private bool _usersSetting;
        public bool UsersSetting
        {
            get => _usersSetting;
            set
            {
                if (_usersSetting == value)
                    return;

                _usersSetting = value;
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => UsersSetting);
            }
        }

        /// <summary>
        /// Maps to Permission.ChannelManagment.
        /// </summary>
        private bool _channelSetting;
        public bool ChannelSetting
        {
            get => _channelSetting;
            set
            {
                if (_channelSetting == value)
                    return;

                _channelSetting = value;
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => ChannelSetting);
            }
        }

        /// <summary>
        /// Maps to Permission.DeviceManagment; DeviceSetting maps to RegistratorManagment instead.
        /// </summary>
        private bool _modulesSetting;
        public bool ModulesSetting
        {
            get => _modulesSetting;
            set
            {
                if (_modulesSetting == value)
                    return;

                _modulesSetting = value;
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => ModulesSetting);
            }
        }

        /// <summary>
        /// Maps to Permission.RegistratorManagment.
        /// </summary>
        private bool _deviceSetting;
        public bool DeviceSetting
        {
            get => _deviceSetting;
            set
            {
                if (_deviceSetting == value)
                    return;

                _deviceSetting = value;
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => DeviceSetting);
            }
        }

        /// <summary>
        /// True for a user whose IsEditable is false; such a user is shown with all four flags set
        /// and locked.
        /// </summary>
        private bool _isAdmin;
        public bool IsAdmin
        {
            get => _isAdmin;
            set
            {
                if (_isAdmin == value)
                    return;

                _isAdmin = value;
                RaisePropertyChanged(() => IsAdmin);
            }
        }

        /// <summary>
        /// Controls whether the permission flags can be changed: true in add mode, false for such
        /// users, otherwise set from the logged-in user's permissions.
        /// </summary>
        private bool _canEditPermission;
        public bool CanEditPermission
        {
            get => _canEditPermission;
            set
            {
                if (_canEditPermission == value)
                    return;

                _canEditPermission = value;
                RaisePropertyChanged(() => CanEditPermission);
            }
        }

        /// <summary>
        /// Password is built before RepeatPassword because RepeatPasswordRule keeps that exact
        /// object; replacing Password later would leave the rule comparing against the old one.
        /// Each field is created with an empty string before its rule is added, so the
        /// construction-time validation runs with no rules and leaves IsValid true.
        /// </summary>
        public UserEditViewModel(ICustomNavigation navigationService,
            IUserManager userManager)
        {
            _navigationService = navigationService;
            _userManager = userManager;
            Name = new ValidationObject<string>("", true);
            Name.Validations.Add(new NameLengthRule());
            Password = new ValidationObject<string>("", true);
            Password.Validations.Add(new PasswordRule());
            RepeatPassword = new ValidationObject<string>("", true);
            RepeatPassword.Validations.Add(new RepeatPasswordRule(Password));
        }

        /// <summary>
        /// Receives the navigation parameter: null opens add mode, a user opens edit mode.
        /// IsEditPage is set before loading so the Save and Delete commands already see the right
        /// mode.
        /// </summary>
        public override void Prepare(User parameter)
        {
            if (parameter == null)
            {
                IsEditPage = false;
                AddNewUser();
            }
            else
            {
                IsEditPage = true;
                GetUserInfo(parameter);
            }
        }

        /// <summary>
        /// Assigning Name.Value and Password.Value runs their rules at once, since the rules were
        /// added in the constructor.
        /// </summary>
        private void GetUserInfo(User parameter)
        {
            _idUser = parameter.Id;
            Name.Value = parameter.Name;
            Password.Value = parameter.Password;
            // Recorded after Password.Value so Validate can tell whether the password was changed.
            _oldPassword = parameter.Password;
            IsAdmin = !parameter.IsEditable;
            if (IsAdmin)
            {
                UsersSetting = true;
                ChannelSetting = true;
                ModulesSetting = true;
                DeviceSetting = true;
                // These flags are fixed on, whatever the Permissions list holds.
                CanEditPermission = false;
            }
            else
            {
                GetPermissionList(parameter.Permissions);
                // Permissions of another user can be changed only when the logged-in user holds
                // Permission.UserManagment.
                CanEditPermission = _userManager.ActualUser.Permissions.Any(x => x == Permission.UserManagment);
            }
        }

        /// <summary>
        /// Add mode starts with no permissions and editable flags. Password holds an empty string
        /// while _oldPassword is null, so Save runs all three validations.
        /// </summary>
        private void AddNewUser()
        {
            UsersSetting = false;
            ChannelSetting = false;
            ModulesSetting =  false;
            DeviceSetting = false;
            CanEditPermission = true;
        }

        /// <summary>
        /// Nothing to load here; all state comes from Prepare, which runs earlier.
        /// </summary>
        public override async Task Initialize()
        {
        }
        
        /// <summary>
        /// Clears all four flags, then sets one per listed permission; duplicates change nothing
        /// and permissions with no case are ignored. Example: a list holding only DeviceManagment
        /// leaves only ModulesSetting true.
        /// </summary>
        private void GetPermissionList(IReadOnlyList<Permission> permissions)
        {
            UsersSetting = false;
            ChannelSetting = false;
            ModulesSetting = false;
            DeviceSetting = false;
            foreach (var p in permissions)
            {
                switch (p)
                {
                    case Permission.ChannelManagment:
                        ChannelSetting = true;
                        break;
                    case Permission.DeviceManagment:
                        ModulesSetting = true;
                        break;
                    case Permission.RegistratorManagment:
                        DeviceSetting = true;
                        break;
                    case Permission.UserManagment:
                        UsersSetting = true;
                        break;
                }
            }
        }

        /// <summary>
        /// With the password unchanged only the name is checked, so a stored password isn't subject
        /// to PasswordRule. Otherwise &amp;&amp; stops at the first failing field, so later fields
        /// keep their old error state; for an invalid name the password fields aren't re-checked.
        /// </summary>
        private bool Validate()
        {
            if (Password.Value==_oldPassword)
                return Name.Validate();
            
            return Name.Validate() && Password.Validate() && RepeatPassword.Validate();
        }

        /// <summary>
        /// Inverse of GetPermissionList: each set flag adds one permission, in a fixed order, and
        /// all flags off gives an empty list.
        /// </summary>
        private List<Permission> SetPermissions()
        {
            var permissionList = new List<Permission>();
            if (UsersSetting)
                permissionList.Add(Permission.UserManagment);
            if (ChannelSetting)
                permissionList.Add(Permission.ChannelManagment);
            if (ModulesSetting)
                permissionList.Add(Permission.DeviceManagment);
            if (DeviceSetting)
                permissionList.Add(Permission.RegistratorManagment);
            return permissionList;
        }

        /// <summary>
        /// Shows the text in a message dialog through the navigation service.
        /// </summary>
        private void ShowError(string msg)
        {
            _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel(msg));
        }
        
        /// <summary>
        /// Translates the error code into user-facing text; a code with no case leaves the message
        /// empty.
        /// </summary>
        private void ShowError(UserManagmentError error)
        {
            string msg = "";
            switch (error)
            {
                case UserManagmentError.None:
                    msg = "Ошибок нет";
                    break;
                case UserManagmentError.InternalError:
                    msg = "Внутренняя ошибка";
                    break;
                case UserManagmentError.NotFound:
                    msg = "Пользователь не найден";
                    break;
                case UserManagmentError.ConflictName:
                    msg = "Пользователь с именем уже зарегистрирован";
                    break;
                case UserManagmentError.NoPermissions:
                    msg = "Недостаточно прав";
                    break;
            }
            _navigationService.Navigate<MessageDialogViewModel, MessageDialogModel>(new MessageDialogModel(msg));
        }

        private MvxRelayCommand _saveCommand;

        /// <summary>
        /// Created on first read and cached, so every binding gets the same command instance.
        /// </summary>
        public IMvxCommand SaveCommand =>
            _saveCommand ?? (_saveCommand = new MvxRelayCommand(() =>
            {
                // Invalid fields stop the save before any user manager call.
                if (!Validate())
                {
                    ShowError("Не все поля корректны");
                    return;
                }

                // Edit mode passes the stored id; both branches go back to the user list only on
                // success, and otherwise show the error and stay on this screen.
                if (IsEditPage)
                {
                    var result = _userManager.EditUser(_idUser, Name.Value, Password.Value, SetPermissions());
                    if (result.IsError)
                    {
                        ShowError(result.ErrorCode);
                        return;
                    }
                    _navigationService.Navigate<UsersSettingViewModel>();
                }
                else
                {       
                    var result = _userManager.AddUser(Name.Value, Password.Value, SetPermissions());
                    if (result.IsError)
                    {
                        ShowError(result.ErrorCode);
                        return;
                    }
                    _navigationService.Navigate<UsersSettingViewModel>();
                }
            }, TimeSpan.FromSeconds(1)));

        private MvxRelayCommand _deleteCommand;
        /// <summary>
        /// Does nothing in add mode. In edit mode it opens a confirmation dialog and deletes only
        /// when the answer's Value is true.
        /// </summary>
        public IMvxCommand DeleteCommand =>
            _deleteCommand ?? (_deleteCommand = new MvxRelayCommand(() =>
            {
                if (IsEditPage)
                {
                    _navigationService
                        .Navigate<QuestionDialogViewModel, QuestionDialogModel>(new QuestionDialogModel("delete_user"
                            ,
                            "Удалить пользователя?",
                            result =>
                            {
                                if (result.Value)
                                {
                                    var deleteResult = _userManager.DeleteUser(_idUser);
                                    if (!deleteResult.IsError)
                                    {
                                        // Compared with ActualUser after the delete: when the
                                        // logged-in account was removed, the session is logged out
                                        // and the login screen opens; otherwise the user list
                                        // opens.
                                        if (_userManager.ActualUser.Id == _idUser)
                                        {
                                            _userManager.LogOut();
                                            _navigationService.Navigate<LoginViewModel>();
                                        }
                                        else
                                        {
                                            _navigationService.Navigate<UsersSettingViewModel>();
                                        }
                                    }
                                    else
                                    {
                                        // A failed delete shows the error and stays on this
                                        // screen.
                                        ShowError(deleteResult.ErrorCode);
                                    }
                                }
                            }));
                }
            }, TimeSpan.FromSeconds(1)));
        
        private MvxRelayCommand _cancelCommand;
        /// <summary>
        /// Cancel and Back both return to the user list without saving anything.
        /// </summary>
        public IMvxCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new MvxRelayCommand(() =>
            {
                _navigationService
                    .Navigate<UsersSettingViewModel>();
            }, TimeSpan.FromSeconds(1)));

        /// <summary>
        /// Chooses between AddUser and EditUser in SaveCommand and enables DeleteCommand; the
        /// setter raises both commands so bindings re-read them.
        /// </summary>
        private bool _isEditPage;
        public bool IsEditPage
        {
            get => _isEditPage;
            set
            {
                if (_isEditPage == value)
                    return;

                _isEditPage = value;
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => DeleteCommand);
                RaisePropertyChanged(() => IsEditPage);
            }
        }

        /// <summary>
        /// Read from the logged-in user on each access and never raised as changed, so bindings see
        /// the value current when they read it.
        /// </summary>
        public bool HavePermission => _userManager.ActualUser.CanUserManagment;

        private MvxRelayCommand _backCommand;

        public IMvxCommand BackCommand =>
            _backCommand ?? (_backCommand = new MvxRelayCommand(() =>
            {
                _navigationService
                    .Navigate<UsersSettingViewModel>();
            }, TimeSpan.FromSeconds(1)));
    }
}
