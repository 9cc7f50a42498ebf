using System;
using System.Linq;
using System.Threading;
using Android.OS;
using Registrator.Core.Settings;
using Registrator.Core.Users;
using Registrator.Tests.Start;
using Registrator.UI.ViewModels;
using Xunit;

namespace Registrator.Tests.Jobs.Users
{
    [Collection("App")]
    public class ServiceMenuTests
    {
        private readonly AppFixture app;

        public ServiceMenuTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// From the login screen's service menu the admin password is reset with the serial key; a wrong
        /// key is refused with the password unchanged; the right key sets the new password and shows the main
        /// screen as the admin. The key is what the dialog's own rule takes: the last five characters of the
        /// factory number. Afterwards the admin password is set back to the factory-number rule for later tests.
        /// </summary>
        [Fact]
        public void ResetAdminPassword_WrongKeyRefused_SerialKeySetsNewPassword()
        {
            var users = app.IoC.Resolve<IUserManager>();
            var serialKey = AppFixture.FactoryNumber.Substring(AppFixture.FactoryNumber.Length - 5);
            const string newPassword = "new-admin";
            var login = app.LogOut(app.MainAsAdmin());
            try
            {
                var menu = app.Next<DialogStartSettingViewModel>(() => AppFixture.Tap(login.SettingCommand));
                var reset = app.Next<DialogResetAdminPasswordViewModel>(() => AppFixture.Tap(menu.ResetAdminPasswordCommand));
                Assert.DoesNotContain(menu, app.ShownViewModels);

                reset.Key.Value = "00000";
                reset.Password.Value = newPassword;
                reset.RepeatPassword.Value = newPassword;
                var message = app.Next<MessageDialogViewModel>(() => AppFixture.Tap(reset.ResetCommand));
                Assert.Equal("Неверный код", message.Message);
                Assert.Equal(AppNavigation.AdminPassword, users.GetAdmin().Data.Password);
                Assert.False(users.IsLogged);
                message.ButtonClick();

                Thread.Sleep(1000); // the reset button drops a second tap within two seconds
                reset.Key.Value = serialKey;
                app.Next<MainViewModel>(() => AppFixture.Tap(reset.ResetCommand));
                Assert.Equal(newPassword, users.GetAdmin().Data.Password);
                Assert.Equal(AppNavigation.Admin, users.ActualUser.Name);
                Assert.True(users.IsLogged);
            }
            finally
            {
                users.ResetAdminPassword(AppNavigation.AdminPassword);
            }
        }

        /// <summary>
        /// The service menu's factory reset asks first (no changes nothing); yes removes the users but the
        /// admin, sets the settings back to their defaults and the admin password to the factory-number rule, and
        /// shows the login screen, where the admin signs in. A reboot is asked for only when the reset fails
        /// (DialogStartSettingViewModel), so a successful one asks for none.
        /// </summary>
        [Fact]
        public void FactoryReset_ClearsUsersAndSettings_BackToLogin()
        {
            var main = app.MainAsAdmin();
            var users = app.IoC.Resolve<IUserManager>();
            var settings = app.IoC.Resolve<ISettingsFacade>();
            var id = Guid.NewGuid().ToString("N").Substring(0, 6);
            Assert.False(users.AddUser("Сброс " + id, "pass1", new[] { Permission.ChannelManagment }).IsError);
            settings.SetDeviceName("Стенд " + id);
            var reboots = PowerManager.RebootRequests.Count;

            var login = app.LogOut(main);
            var menu = app.Next<DialogStartSettingViewModel>(() => AppFixture.Tap(login.SettingCommand));
            var question = app.Next<QuestionDialogViewModel>(() => AppFixture.Tap(menu.ResetDeviceCommand));
            Assert.Equal("Вы действительно хотите сбросить настройки?", question.Model.Message);
            question.NegativeClick();
            Assert.Contains(users.GetUsers(), u => u.Name == "Сброс " + id);
            Assert.Equal("Стенд " + id, settings.DeviceName);

            question = app.Next<QuestionDialogViewModel>(() => AppFixture.Tap(menu.ResetDeviceCommand));
            login = app.Next<LoginViewModel>(() => question.PositiveClick());
            Assert.Equal(reboots, PowerManager.RebootRequests.Count);
            Assert.Contains(app.Device.ShownHistory, v => v.ViewModel is DialogProgressViewModel);
            Assert.DoesNotContain(menu, app.ShownViewModels);
            Assert.Equal(new[] { AppNavigation.Admin }, users.GetUsers().Select(u => u.Name));
            Assert.Equal("РГ10", settings.DeviceName);
            Assert.Equal(AppNavigation.AdminPassword, users.GetAdmin().Data.Password);
            Assert.False(users.IsLogged);

            app.SignIn(login, AppNavigation.Admin, AppNavigation.AdminPassword);
            Assert.Equal(AppNavigation.Admin, users.ActualUser.Name);
        }
    }
}
