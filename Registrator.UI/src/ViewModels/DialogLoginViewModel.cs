using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Registrator.Core.Users;
using Registrator.UI.Commands;
using Registrator.UI.Models;
using Registrator.UI.Validation.Rules;

namespace Registrator.UI.ViewModels
{
	public class DialogLoginViewModel : MvxViewModel
	{
		private readonly ICustomNavigation _navigationService;
		private readonly IUserManager _userManager;
		private List<User> _coreUsers;

		private string _selectedUser;
		public MvxObservableCollection<string> Users;
		public ValidationObject<string> Password;

		private readonly MvxInteraction<bool> _interaction = new MvxInteraction<bool>();

		public string SelectedUser
		{
			get => _selectedUser;
			set
			{
				if (string.Equals(_selectedUser, value, StringComparison.Ordinal))
					return;
				_selectedUser = value;
				RaisePropertyChanged(() => SingInCommand);
				RaisePropertyChanged(() => SelectedUser);
			}
		}
		public IMvxInteraction<bool> Interaction => _interaction;

		private MvxRelayCommand _singInCommand;
		private MvxRelayCommand _logOutCommand;

		public DialogLoginViewModel(IUserManager userManager, ICustomNavigation navigationService)
		{
			_userManager = userManager;
			_navigationService = navigationService;
			_coreUsers = new List<User>();
			Users = new MvxObservableCollection<string>();
			Password = new ValidationObject<string>("", true);
			Password.Validations.Add(new PasswordRule());
		}

		public override async Task Initialize()
		{
			_coreUsers = _userManager.GetUsers().Select(x => x).ToList();
			var users = _coreUsers.Select(x => x.Name).ToList();
			Users.AddRange(users);
			SelectedUser = Users.First(x => x == _userManager.ActualUser.Name);
		}

		private void ShowError(string msg)
		{
			_navigationService.Navigate<MessageDialogViewModel,MessageDialogModel>(new MessageDialogModel(msg));
		}

		public IMvxCommand SingInCommand => _singInCommand ?? (_singInCommand =
									   new MvxRelayCommand(() =>
									   {
										   _interaction.Raise(true);
										   if (!Password.Validate())
										   {
											   ShowError("Неверный пароль");

											   return;
										   }

										   var user = _coreUsers.First(x => x.Name == SelectedUser);
										   if (user.Password != Password.Value)
										   {
											   ShowError("Неверный пароль");
											   return;
										   }
										   
										   if (_userManager.ActualUser.Id != user.Id)
										   {
											   _userManager.LogOut();
											   _userManager.SetUser(user);
											   _navigationService.Close(this);
											   _navigationService.NavigateToMain();
											   return;
										   }
										   _navigationService.Close(this);
									   }, TimeSpan.FromSeconds(1))
		);

		public IMvxCommand LogOutCommand => _logOutCommand ?? (_logOutCommand =
			new MvxRelayCommand(() =>
			{
				_interaction.Raise(true);
				_userManager.LogOut();
				_navigationService.Close(this);
				_navigationService.Navigate<LoginViewModel>();
			}, TimeSpan.FromSeconds(1))
		);
	}
}
