/*
 * Defines the contract for managing application users: a current user exposed with change
 * notifications, listing and lookup, add/edit/delete operations that report failures through
 * UserManagmentError values, admin password reset, restoring defaults, and attaching a user event
 * log through Init.
 */
using Jalmenex.Base;
using Registrator.Core.EventLog;
using System.Collections.Generic;

namespace Registrator.Core.Users
{
    public interface IUserManager
    {
        User ActualUser { get; }
        bool IsLogged { get; }
        event System.EventHandler<User> ActualUserChanged;
        event System.EventHandler<User> PasswordChanged;
        IReadOnlyList<User> GetUsers();
        Result<User> GetUser(int id);
        Result<User, UserManagmentError> GetAdmin();
        Result<bool, UserManagmentError> AddUser(string name, string password, IReadOnlyList<Permission> permissions);
        Result<bool, UserManagmentError> EditUser(int id, string name, string password, IReadOnlyList<Permission> permissions);
        Result<bool, UserManagmentError> DeleteUser(int id);
        void SetUser(User user);
        void LogOut();
        Result<int> ResetAdminPassword(string password);
        Result<bool> SetDefault();
        void Init(IUserEventlog logger);
    }


    /// <summary>
    /// Rights that can be granted to a user; AddUser and EditUser each take a list of them.
    /// </summary>
    public enum Permission
    {
        UserManagment,
        DeviceManagment,
        ChannelManagment,
        RegistratorManagment
    }

    public enum UserManagmentError
    {
        None,
        InternalError,
        NotFound,
        ConflictName,
        NoPermissions

    }
}
