/*
 * Runs one user's full life on the shared started app, driven as the admin. The admin opens the
 * users list and creates a user with channel rights only. A first save with a differing repeat
 * password is refused, and the fixed one is saved. The admin then renames the user. The renamed
 * user signs in and is refused the input modules change with the app's message. Finally the admin
 * signs back in and deletes the user, so nothing is left behind for later tests.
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
    public class UsersTests
    {
        private readonly AppFixture app;

        public UsersTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// The admin lists the users, adds one (a repeat that differs is refused with nothing added), edits
        /// it; the user signs in and, having channel rights only, is refused the input module page with the app's
        /// message; the admin deletes the user.
        /// </summary>
        [Fact]
        public void AddEditDelete_UserSignsIn_PageWithoutPermissionRefused()
        {
            var main = app.MainAsAdmin();
            var userManager = app.IoC.Resolve<IUserManager>();
            // The suffix keeps the name unique across the run, since the app and its user data are
            // shared by the whole collection.
            var name = "Оператор " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var renamed = name + " 2";
            const string password = "pass1";

            var list = app.Next<UsersSettingViewModel>(() => AppFixture.Tap(main.OpenUsersSettingCommand));
            Assert.True(list.HavePermissionForEdit);
            var adminRow = Assert.Single(list.UsersSetting, r => r.Name == AppNavigation.Admin);
            // The admin row is listed but can never be opened for editing.
            Assert.False(adminRow.IsEditable);

            var edit = app.Next<UserEditViewModel>(() => AppFixture.Tap(list.CreateNewUserCommand));
            Assert.False(edit.IsEditPage);
            edit.Name.Value = name;
            edit.Password.Value = password;
            edit.RepeatPassword.Value = "pass2";
            edit.ChannelSetting = true;
            // A differing repeat password makes the save show a message and put an error on the
            // repeat field. The user manager confirms that no user was added.
            var message = app.Next<MessageDialogViewModel>(() => AppFixture.Tap(edit.SaveCommand));
            Assert.Equal("Не все поля корректны", message.Message);
            Assert.Equal("Пароли не совпадают", edit.RepeatPassword.ErrorMessage);
            Assert.DoesNotContain(userManager.GetUsers(), u => u.Name == name);
            message.ButtonClick();

            edit.RepeatPassword.Value = password;
            // A successful save goes back to the list. Next returns the newly shown list view
            // model, not the earlier one.
            list = app.Next<UsersSettingViewModel>(() => AppFixture.Tap(edit.SaveCommand));
            var row = Assert.Single(list.UsersSetting, r => r.Name == name);
            Assert.True(row.IsEditable);
            Assert.True(row.IsEditChannels);
            // Only channel rights were ticked, so the row's other three permission flags stay
            // false.
            Assert.False(row.IsEditModules || row.IsEditUsers || row.IsEditDevice);

            edit = app.Next<UserEditViewModel>(() => row.EditUser());
            Assert.True(edit.IsEditPage);
            Assert.Equal(name, edit.Name.Value);
            Assert.True(edit.ChannelSetting);
            Assert.False(edit.ModulesSetting);
            edit.Name.Value = renamed;
            list = app.Next<UsersSettingViewModel>(() => AppFixture.Tap(edit.SaveCommand));
            Assert.Contains(list.UsersSetting, r => r.Name == renamed);
            Assert.DoesNotContain(list.UsersSetting, r => r.Name == name);

            // SwitchUser itself asserts that the renamed user became the actual user.
            app.SwitchUser(main, renamed, password);
            Assert.Equal(renamed, main.UserName);
            var modules = app.Next<ModulesInputSettingViewModel>(() => AppFixture.Tap(main.OpenInputModulesSettingCommand));
            message = app.Next<MessageDialogViewModel>(() => AppFixture.Tap(modules.AddNewModuleCommand));
            Assert.Equal("У вас нет доступа на изменение параметров", message.Message);
            // The module edit page opens as well, but read-only. It is already shown by the time
            // of the message, so the test waits for it without Next.
            var moduleEdit = app.WaitForShown<ModuleInputEditViewModel>();
            Assert.False(moduleEdit.IsEditable);
            message.ButtonClick();
            app.Next<ModulesInputSettingViewModel>(() => AppFixture.Tap(moduleEdit.BackCommand));

            // The renamed user has no users rights (IsEditUsers was false), so the admin signs
            // back in to delete them.
            app.SwitchUser(main, AppNavigation.Admin, AppNavigation.AdminPassword);
            list = app.Next<UsersSettingViewModel>(() => AppFixture.Tap(main.OpenUsersSettingCommand));
            edit = app.Next<UserEditViewModel>(() => list.UsersSetting.Single(r => r.Name == renamed).EditUser());
            var question = app.Next<QuestionDialogViewModel>(() => AppFixture.Tap(edit.DeleteCommand));
            Assert.Equal("Удалить пользователя?", question.Model.Message);
            // Yes deletes the user and returns to the list. The deletion is checked in both the
            // list and the user manager.
            list = app.Next<UsersSettingViewModel>(() => question.PositiveClick());
            Assert.DoesNotContain(list.UsersSetting, r => r.Name == renamed);
            Assert.DoesNotContain(userManager.GetUsers(), u => u.Name == renamed);
            // Back leaves the users list; the next test's GoToMain waits for the main screen and
            // closes any dialog left open.
            AppFixture.Tap(list.BackCommand);
        }
    }
}
