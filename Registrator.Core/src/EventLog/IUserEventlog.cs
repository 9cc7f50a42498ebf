/*
 * Logs user account changes and sessions: adding, editing and deleting users, logins, logouts and
 * admin password resets.
 */
using Registrator.Core.Users;

namespace Registrator.Core.EventLog {
    public interface IUserEventlog {
        void LogAddUser(User User);
        void LogEditUser(User oldUser, User newUser);
        void LogDeleteUser(string name);
        void LogIn(string name);
        void LogOut(string name);
        void ResetAdminPassword();
    }
}
