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
        /// Job 2: a wrong password shows the error message and stays on the login screen; the admin's password, the
        /// last five characters of the factory number (Setup), signs in and shows the main screen with its channel tiles.
        /// (The only test that signs in, so the login screen is the top one until it does.)
        /// </summary>
        [Fact]
        public void WrongPasswordStaysOnLogin_AdminPasswordFromFactoryNumberShowsMainWithTiles()
        {
            var login = app.WaitForShown<LoginViewModel>(vm => vm.LoginFormVisibility);
            Assert.Equal(AppFixture.FactoryNumber, app.IoC.Resolve<ISystemSettings>().FactoryNumber);
            login.SelectedUser = Admin;

            login.Password.Value = "wrong";
            AppFixture.Tap(login.SingInCommand);
            var message = app.WaitForShown<MessageDialogViewModel>(vm => vm.Message == "Неверный пароль");
            Assert.DoesNotContain(app.Device.ShownHistory, v => v.ViewModel is MainViewModel);
            Assert.Same(login, app.Device.Presenter.ShownViews.Last(v => v.Kind == MvvmCross.Platforms.Android.Presenters.MvxViewKind.Activity).ViewModel);
            message.ButtonClick();

            login.Password.Value = "89012";
            AppFixture.Tap(login.SingInCommand);
            app.WaitForShown<ChannelsViewModel>(vm => !vm.IsLoadingData && vm.Channels.Count > 0);
            Assert.Contains(app.ShownViewModels, vm => vm is MainViewModel);
            Assert.Equal(Admin, app.IoC.Resolve<IUserManager>().ActualUser.Name);
        }

        /// <summary>Job 3's entry: the login screen's setting button opens the service menu.</summary>
        [Fact]
        public void SettingButton_OpensServiceMenu()
        {
            var login = app.WaitForShown<LoginViewModel>();

            AppFixture.Tap(login.SettingCommand);

            var menu = app.WaitForShown<DialogStartSettingViewModel>();
            AppFixture.Tap(menu.CloseCommand);
            AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(menu), "service menu closed");
        }
    }
}
