/*
 * Takes the shared started app through a user switch and back. The admin adds a user with channel
 * rights only. The main screen's login dialog refuses a wrong password and keeps the admin, then
 * signs that user in. Logging out shows the login screen, where the admin signs in again, so later
 * tests in the collection find the admin signed in.
 */
using System;
using System.Linq;
using Registrator.Core.Users;
using Registrator.Tests.Start;
using Registrator.UI.ViewModels;
using Xunit;

namespace Registrator.Tests.Jobs.Users
{
    [Collection("App")]
    public class SwitchUserTests
    {
        private readonly AppFixture app;

        public SwitchUserTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// On the main screen's login dialog another user signs in (a wrong password is refused, the admin
        /// stays); log out shows the login screen, where the admin signs in again.
        /// </summary>
        [Fact]
        public void AnotherUserSignsIn_LogOutShowsLogin()
        {
            var main = app.MainAsAdmin();
            var users = app.IoC.Resolve<IUserManager>();
            // A random six-character suffix keeps the name unique, because users added here stay
            // in the shared app's data for the rest of the run.
            var name = "Смена " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Assert.False(users.AddUser(name, "pass1", new[] { Permission.ChannelManagment }).IsError);

            var dialog = app.OpenLoginDialog(main);
            Assert.Equal(AppNavigation.Admin, dialog.SelectedUser);
            Assert.Contains(name, dialog.Users);
            dialog.SelectedUser = name;
            dialog.Password.Value = "wrong";
            // Next records the view models shown before the tap, so the message it returns is the
            // one this tap opened.
            var message = app.Next<MessageDialogViewModel>(() => AppFixture.Tap(dialog.SingInCommand));
            Assert.Equal("Неверный пароль", message.Message);
            Assert.Equal(AppNavigation.Admin, users.ActualUser.Name);
            message.ButtonClick();

            dialog.Password.Value = "pass1";
            AppFixture.Tap(dialog.SingInCommand);
            // A successful sign-in opens no new view model here, so the test waits for the dialog
            // to close instead of using Next.
            AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(dialog), "login dialog closed");
            Assert.Equal(name, users.ActualUser.Name);
            Assert.Equal(name, main.UserName);

            var login = app.LogOut(main);
            Assert.False(users.IsLogged);
            Assert.Same(login, app.TopActivity());
            // The form appears only once the login screen's greeting is over, and the login screen
            // must still be the top activity after that.
            AppFixture.WaitUntil(() => login.LoginFormVisibility, "login form shown");
            Assert.Same(login, app.TopActivity());

            app.SignIn(login, AppNavigation.Admin, AppNavigation.AdminPassword);
            Assert.Equal(AppNavigation.Admin, users.ActualUser.Name);
        }
    }
}
