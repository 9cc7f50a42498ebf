/*
 * Checks user sign-in, permissions and channel groups against databases and files in a fresh
 * temporary folder. SignIn compares a chosen user's stored password with the typed one and only
 * then makes that user current. The admin tests show that the admin keeps the password it was
 * first created with and that a user lacking the user permission is refused. The group test shows
 * a saved group, alongside the built-in group of every channel, comes back from the files after a
 * new GroupManager is made.
 */
using System;
using System.IO;
using System.Linq;
using Registrator.Core;
using Registrator.Core.Users;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using Xunit;

namespace Registrator.Tests.Core
{
    public class UsersAndGroupsTests : IDisposable
    {
        private readonly string root = Directory.CreateTempSubdirectory("coreusers").FullName;
        private readonly UserDbManager userDb;
        private readonly TestFileService files;

        public UsersAndGroupsTests()
        {
            userDb = new UserDbManager(Path.Combine(root, "users.db"));
            userDb.Open();
            // Files go to the same folder as users.db, so group files and the database are both
            // removed in Dispose.
            files = new TestFileService(root);
        }

        public void Dispose()
        {
            userDb.Close();
            Directory.Delete(root, true);
        }

        /// <summary>The login screens' check: the chosen user's stored password against the one typed.</summary>
        private static bool SignIn(IUserManager users, User user, string password)
        {
            // A plain comparison of the stored password with the typed one; the user becomes
            // current only on a match.
            if (user.Password != password)
            {
                return false;
            }

            users.SetUser(user);
            return true;
        }

        [Fact]
        public void The_built_in_admin_signs_in_with_the_password_it_was_created_with_and_not_another()
        {
            // The first manager on an empty database creates the admin with 34567.
            var users = new UserManager(userDb, files, "Администратор", "34567");
            Assert.False(users.IsLogged);

            // A restart with another default password keeps the admin as it was created.
            users = new UserManager(userDb, files, "Администратор", "99999");
            var admin = users.GetAdmin();
            Assert.False(admin.IsError, admin.Message);
            Assert.Equal("Администратор", admin.Data.Name);
            Assert.False(admin.Data.IsEditable);

            // A failed sign-in leaves nobody signed in.
            Assert.False(SignIn(users, admin.Data, "99999"));
            Assert.False(users.IsLogged);
            Assert.True(SignIn(users, admin.Data, "34567"));
            Assert.True(users.IsLogged);
            Assert.Equal(admin.Data.Id, users.ActualUser.Id);
        }

        [Fact]
        public void A_user_without_the_user_permission_is_refused_user_changes()
        {
            var users = new UserManager(userDb, files, "Администратор", "34567");
            Assert.True(SignIn(users, users.GetAdmin().Data, "34567"));

            // Added while signed in as admin, who holds the user permission.
            var added = users.AddUser("Оператор", "1111", new[] { Permission.ChannelManagment });
            Assert.False(added.IsError, added.Message);
            var operatorUser = users.GetUsers().Single(u => u.Name == "Оператор");
            Assert.Equal(new[] { Permission.ChannelManagment }, operatorUser.Permissions);
            Assert.True(operatorUser.CanChannelManagment);
            Assert.False(operatorUser.CanUserManagment);

            Assert.True(SignIn(users, operatorUser, "1111"));
            // With the operator signed in, both adding and deleting a user fail with
            // NoPermissions.
            var refused = users.AddUser("Второй", "2222", new[] { Permission.UserManagment });
            Assert.True(refused.IsError);
            Assert.Equal(UserManagmentError.NoPermissions, refused.ErrorCode);
            Assert.Equal(UserManagmentError.NoPermissions, users.DeleteUser(users.GetAdmin().Data.Id).ErrorCode);
            // Two users means only the admin and the operator; the refused add stored nothing.
            Assert.Equal(2, users.GetUsers().Count);
        }

        [Fact]
        public void A_group_keeps_its_channels_across_a_restart_of_the_manager()
        {
            var channelDb = new ChannelDbManager(Path.Combine(root, "channel.db"));
            channelDb.Open();
            try
            {
                foreach (var number in new[] { 1, 2, 3 })
                {
                    // The channel rows are written straight to the database, without the core,
                    // with numbers 1 to 3.
                    var created = channelDb.Create(new ChannelConfData(100 + number, number, "Канал " + number, 1, "", "t", DateTime.Now.Ticks, 0, 0, 0, 0));
                    Assert.False(created.IsError, created.Message);
                }

                var groups = new GroupManager(GroupManagerHelper.GetChannelsFunction(channelDb), files);
                var added = groups.Add("Котёл", new[] { 1, 3 }.ToList());
                Assert.False(added.IsError, added.Message);

                // A second manager over the same database and files must rebuild the groups from
                // what the first one saved.
                var restarted = new GroupManager(GroupManagerHelper.GetChannelsFunction(channelDb), files);
                var all = restarted.GetAll();
                // The built-in group comes first and lists all three channel numbers; the saved
                // group lists only 1 and 3.
                Assert.Equal(new[] { "Все", "Котёл" }, all.Select(g => g.Name));
                Assert.Equal(new[] { 1, 3 }, all.Single(g => g.Name == "Котёл").ChannelNumbers);
                Assert.Equal(new[] { 1, 2, 3 }, all.Single(g => g.Name == "Все").ChannelNumbers);
            }
            finally
            {
                // Closed in finally so a failed assertion does not leave channel.db open when
                // Dispose deletes the folder.
                channelDb.Close();
            }
        }
    }
}
