using System.Linq;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;
using Registrator.UI.ViewModels;

namespace Registrator.Tests.Start
{
    /// <summary>What a job test does first: reach the main screen from wherever the shared app is.</summary>
    public static class AppNavigation
    {
        public const string Admin = "Администратор";

        /// <summary>The admin's password: the last five characters of the factory number (Setup).</summary>
        public static string AdminPassword => AppFixture.FactoryNumber.Substring(AppFixture.FactoryNumber.Length - 5);

        /// <summary>
        /// Closes the dialogs left open, signs in as the admin if the login screen is the one shown, and returns the
        /// main screen's view model (whoever is signed in).
        /// </summary>
        public static MainViewModel GoToMain(this AppFixture app)
        {
            CloseDialogs(app);
            AppFixture.WaitUntil(() => TopActivity(app) is MainViewModel || TopActivity(app) is LoginViewModel, "main or login screen shown");
            if (TopActivity(app) is MainViewModel main)
            {
                return main;
            }

            var login = (LoginViewModel)TopActivity(app);
            AppFixture.WaitUntil(() => login.LoginFormVisibility, "login form shown");
            login.SelectedUser = Admin;
            login.Password.Value = AdminPassword;
            AppFixture.Tap(login.SingInCommand);
            AppFixture.WaitUntil(() => TopActivity(app) is MainViewModel, "main screen shown");
            CloseDialogs(app);
            return (MainViewModel)TopActivity(app);
        }

        /// <summary>The view model of the activity the user sees (the top one, not stopped).</summary>
        public static IMvxViewModel TopActivity(this AppFixture app) =>
            app.Device.Presenter.ShownViews.LastOrDefault(v => v.Kind == MvxViewKind.Activity && !v.IsStopped)?.ViewModel;

        /// <summary>Closes every dialog shown now, newest first, as the user's dismissing them would.</summary>
        public static void CloseDialogs(this AppFixture app)
        {
            var navigation = app.IoC.Resolve<IMvxNavigationService>();
            foreach (var dialog in app.Device.Presenter.ShownViews.Where(v => v.Kind == MvxViewKind.DialogFragment).Reverse().ToList())
            {
                navigation.Close(dialog.ViewModel).Wait(AppFixture.Timeout);
            }
        }
    }
}
