using System;
using System.Linq;
using MvvmCross.ViewModels;
using Registrator.Core.Users;
using Registrator.Tests.Start;
using Registrator.UI.ViewModels;
using Xunit;

namespace Registrator.Tests.Jobs.Users
{
    /// <summary>The user's steps the users, switch-user and service-menu tests share.</summary>
    internal static class UserSteps
    {
        /// <summary>Does what the action starts and waits for a view model of type T that was not shown before it.</summary>
        public static T Next<T>(this AppFixture app, Action action, Func<T, bool> condition = null) where T : class, IMvxViewModel
        {
            var before = app.ShownViewModels.ToList();
            action();
            return app.WaitForShown<T>(vm => !before.Contains(vm) && (condition?.Invoke(vm) ?? true));
        }

        /// <summary>The main screen with the admin signed in (through the main screen's login dialog if another user is).</summary>
        public static MainViewModel MainAsAdmin(this AppFixture app)
        {
            var main = app.GoToMain();
            if (app.IoC.Resolve<IUserManager>().ActualUser.Name != AppNavigation.Admin)
            {
                app.SwitchUser(main, AppNavigation.Admin, AppNavigation.AdminPassword);
            }

            return main;
        }

        /// <summary>The main screen's user button: the login dialog.</summary>
        public static DialogLoginViewModel OpenLoginDialog(this AppFixture app, MainViewModel main) =>
            app.Next<DialogLoginViewModel>(() => AppFixture.Tap(main.ChangeUserCommand));

        /// <summary>Another user signs in through the main screen's login dialog.</summary>
        public static void SwitchUser(this AppFixture app, MainViewModel main, string name, string password)
        {
            var dialog = app.OpenLoginDialog(main);
            dialog.SelectedUser = name;
            dialog.Password.Value = password;
            AppFixture.Tap(dialog.SingInCommand);
            AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(dialog), "login dialog closed");
            Assert.Equal(name, app.IoC.Resolve<IUserManager>().ActualUser.Name);
        }

        /// <summary>Logs out through the main screen's login dialog; returns the login screen shown.</summary>
        public static LoginViewModel LogOut(this AppFixture app, MainViewModel main)
        {
            var dialog = app.OpenLoginDialog(main);
            return app.Next<LoginViewModel>(() => AppFixture.Tap(dialog.LogOutCommand));
        }

        /// <summary>Signs in on the login screen once its greeting is over; returns the main screen it opens.</summary>
        public static MainViewModel SignIn(this AppFixture app, LoginViewModel login, string name, string password)
        {
            AppFixture.WaitUntil(() => login.LoginFormVisibility, "login form shown");
            login.SelectedUser = name;
            login.Password.Value = password;
            return app.Next<MainViewModel>(() => AppFixture.Tap(login.SingInCommand));
        }
    }
}
