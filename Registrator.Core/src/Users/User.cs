/*
 * Represents one user account with a name, id, password, an editable flag and a list of
 * permissions; each Can property reports whether the list contains the matching permission.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Registrator.Core.Users
{
    public class User
    {
        public string Name { get; }
        public int Id { get; set; }
        public string Password { get; set; }
        public bool IsEditable { get; }
        public IReadOnlyList<Permission> Permissions { get; }

        /// <summary>
        /// Internal, so only this assembly creates users; Name, IsEditable and Permissions are
        /// fixed after construction while Id and Password can change.
        /// </summary>
        internal User(int id, string name, string password, IReadOnlyList<Permission> permissions, bool isEditable)
        {
            Id = id;
            Name = name;
            Password = password;
            Permissions = permissions;
            IsEditable = isEditable;
        }

        public bool CanChannelManagment => Permissions.Contains(Permission.ChannelManagment);
        public bool CanDeviceManagment => Permissions.Contains(Permission.DeviceManagment);
        public bool CanRegistratorManagment => Permissions.Contains(Permission.RegistratorManagment);
        public bool CanUserManagment => Permissions.Contains(Permission.UserManagment);
    }
}
