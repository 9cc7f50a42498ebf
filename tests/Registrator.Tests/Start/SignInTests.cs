using System.Linq;
using Registrator.Core.Settings;
using Registrator.Core.Users;
using Registrator.UI.ViewModels;
using Xunit;

namespace Registrator.Tests.Start
{
    [Collection("App")]
    public class SignInTests
    {
        private const string Admin = "Администратор";
        private readonly AppFixture app;

        public SignInTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// A wrong password shows the error message and stays on the login screen; the admin's password, the
        /// last five characters of the factory number (Setup), signs in and shows the main screen with its channel tiles.
        /// </summary>
        [Fact]
        public void WrongPasswordStaysOnLogin_AdminPasswordFromFactoryNumberShowsMainWithTiles()
        {
            var login = ShowLogin();
            AppFixture.WaitUntil(() => login.LoginFormVisibility, "login form shown");
            Assert.Equal(AppFixture.FactoryNumber, app.IoC.Resolve<ISystemSettings>().FactoryNumber);
            var mainsBefore = app.Device.ShownHistory.Count(v => v.ViewModel is MainViewModel);
            login.SelectedUser = Admin;

            login.Password.Value = "wrong";
            AppFixture.Tap(login.SingInCommand);
            var message = app.WaitForShown<MessageDialogViewModel>(vm => vm.Message == "Неверный пароль");
            Assert.Equal(mainsBefore, app.Device.ShownHistory.Count(v => v.ViewModel is MainViewModel));
            Assert.Same(login, app.TopActivity());
            message.ButtonClick();

            login.Password.Value = "89012";
            AppFixture.Tap(login.SingInCommand);
            app.WaitForShown<ChannelsViewModel>(vm => !vm.IsLoadingData && vm.Channels.Count > 0);
            Assert.IsType<MainViewModel>(app.TopActivity());
            Assert.Equal(Admin, app.IoC.Resolve<IUserManager>().ActualUser.Name);
        }

        /// <summary>The login screen: the one shown, or the one logging out from the main screen's login dialog gives.</summary>
        private LoginViewModel ShowLogin()
        {
            app.CloseDialogs();
            AppFixture.WaitUntil(() => app.TopActivity() is MainViewModel || app.TopActivity() is LoginViewModel, "main or login screen shown");
            if (app.TopActivity() is MainViewModel main)
            {
                AppFixture.Tap(main.ChangeUserCommand);
                AppFixture.Tap(app.WaitForShown<DialogLoginViewModel>().LogOutCommand);
                AppFixture.WaitUntil(() => app.TopActivity() is LoginViewModel, "login screen shown");
            }

            return (LoginViewModel)app.TopActivity();
        }

        /// <summary>The login screen's setting button opens the service menu.</summary>
        [Fact]
        public void SettingButton_OpensServiceMenu()
        {
            var login = ShowLogin();

            AppFixture.Tap(login.SettingCommand);

            var menu = app.WaitForShown<DialogStartSettingViewModel>();
            AppFixture.Tap(menu.CloseCommand);
            AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(menu), "service menu closed");
        }
    }
}
