/*
 * Lists the users for the settings screen and opens the edit screen for one of them or for a new
 * user. Initialize fills two parallel lists, the core users and numbered row models, and a row
 * allows editing only when that user is editable and the logged-in user holds UserManagment. Row
 * clicks arrive through OnClick with a user id, which is looked up in the core list and handed to
 * EditUserCommand.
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

namespace Registrator.UI.ViewModels
{
    public class UsersSettingViewModel : MvxViewModel, IToolbar, IRecyclerItem
    {
        private readonly ICustomNavigation _navigationService;
        private readonly IUserManager _userManager;
        /// <summary>
        /// A public field rather than a property, so replacing the reference isn't notified; rows
        /// are only appended to it.
        /// </summary>
        public MvxObservableCollection<UserItemModel> UsersSetting;
        private List<User> _coreUsers;
        private bool _haveEditPermition;

        public bool HavePermissionForEdit
        {
            get => _haveEditPermition;
            set
            {
                if (_haveEditPermition == value)
                    return;

                _haveEditPermition = value;
                RaisePropertyChanged(() => HavePermissionForEdit);
            }
        }

        public UsersSettingViewModel(ICustomNavigation navigationService,
            IUserManager userManager)
        {
            _navigationService = navigationService;
            _userManager = userManager;
            _coreUsers = new List<User>();
            UsersSetting = new MvxObservableCollection<UserItemModel>();
        }

        public override async Task Initialize()
        {
            var users = _userManager.GetUsers();
            HavePermissionForEdit = _userManager.ActualUser.Permissions.Any(x => x == Permission.UserManagment);
            // Rows are numbered from 1: the third user gets number 3. Nothing is cleared first, so
            // a second Initialize call would append duplicates.
            for (var i = 0; i < users.Count; i++)
            {
                _coreUsers.Add(users[i]);
                var allowEdit = users[i].IsEditable && HavePermissionForEdit;
                UsersSetting.Add(new UserItemModel(users[i], i + 1, this, allowEdit));
            }
        }

        private MvxRelayCommand _createNewUserCommand;

        public IMvxCommand CreateNewUserCommand =>
            _createNewUserCommand ?? (_createNewUserCommand = new MvxRelayCommand(() =>
            {
                // Null as the parameter puts UserEditViewModel into add mode.
                _navigationService.Navigate<UserEditViewModel, User>(null);
            }, TimeSpan.FromSeconds(1)));
        
        
        private MvxRelayCommand _backCommand;

        public IMvxCommand BackCommand =>
            _backCommand ?? (_backCommand = new MvxRelayCommand(() =>
            {
                _navigationService.NavigateToMain();
            }, TimeSpan.FromSeconds(1)));
        
        private MvxRelayCommand _editUserCommand;

        public IMvxCommand EditUserCommand =>
            _editUserCommand ?? (_editUserCommand = new MvxRelayCommand(user =>
            {
                _navigationService.Navigate<UserEditViewModel, User>((User)user);
            }, TimeSpan.FromSeconds(1)));

        /// <summary>
        /// arg must be a boxed int user id; an id with no match is ignored.
        /// </summary>
        public void OnClick(object arg)
        {
            var user = _coreUsers.FirstOrDefault(x => x.Id == (int)arg);
            if (user != null)
            {
                EditUserCommand?.Execute(user);
            }
        }
    }
}
