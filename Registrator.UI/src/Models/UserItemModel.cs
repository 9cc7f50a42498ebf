/*
 * Presents one user as a bindable row. The constructor copies the id, name and row number into
 * read-only properties and turns the user's permission list into four boolean flags. The flags
 * have private setters and are written only by GetPermissionList, which runs from the constructor,
 * so they stay fixed for the row's lifetime. EditUser passes the user Id to the row's click
 * handler.
 */
using MvvmCross.ViewModels;
using Registrator.Core.Users;
using Registrator.UI.ViewModels;

namespace Registrator.UI.Models
{
    /// <summary>
    /// Row for one user; the four permission flags come from the user's permission list.
    /// </summary>
    public class UserItemModel : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// isEditable is stored as given and does not depend on the user's permissions.
        /// </summary>
        public UserItemModel(User coreModel, int number, IRecyclerItem recyclerItem, bool isEditable)
        {
            // Number is the position supplied by the caller and is independent of Id.
            Number = number;
            Id = coreModel.Id;
            Name = coreModel.Name;
            IsEditable = isEditable;
            // Flags are cleared first, so a permission absent from the list always shows as off.
            GetPermissionList(coreModel.Permissions);
            RecyclerItem = recyclerItem;
        }

        /// <summary>
        /// Duplicate permissions just set the same flag twice, and values without a case here are
        /// ignored.
        /// </summary>
        private void GetPermissionList(System.Collections.Generic.IReadOnlyList<Permission> permissions)
        {
            IsEditDevice = false;
            IsEditModules = false;
            IsEditUsers = false;
            IsEditChannels = false;
            // A null permission list throws here; an empty one leaves all four flags false.
            foreach (var item in permissions)
            {
                switch (item)
                {
                    case Permission.ChannelManagment:
                        IsEditChannels = true;
                        break;
                    // Device management sets IsEditModules, not IsEditDevice.
                    case Permission.DeviceManagment:
                        IsEditModules = true;
                        break;
                    // EditRegistrator maps to IsEditDevice.
                    case Permission.RegistratorManagment:
                        IsEditDevice = true;
                        break;
                    case Permission.UserManagment:
                        IsEditUsers = true;
                        break;
                }
            }
        }

        public int Id { get; }
        public int Number { get; }
        public string Name { get; }
        public bool IsEditable { get; }

        private bool _isEditUsers;

        public bool IsEditUsers
        {
            get => _isEditUsers;
            // The setters are private and compare first, so PropertyChanged fires only when a flag
            // flips during GetPermissionList; the other flag setters follow the same pattern.
            private set
            {
                if (_isEditUsers == value) return;
                _isEditUsers = value;
                RaisePropertyChanged(() => IsEditUsers);
            }
        }

        private bool _isEditModules;

        public bool IsEditModules
        {
            get => _isEditModules;
            private set
            {
                if (_isEditModules == value) return;
                _isEditModules = value;
                RaisePropertyChanged(() => IsEditModules);
            }
        }

        private bool _isEditChannels;

        public bool IsEditChannels
        {
            get => _isEditChannels;
            private set
            {
                if (_isEditChannels == value) return;
                _isEditChannels = value;
                RaisePropertyChanged(() => IsEditChannels);
            }
        }

        private bool _isEditDevice;

        public bool IsEditDevice
        {
            get => _isEditDevice;
            private set
            {
                if (_isEditDevice == value) return;
                _isEditDevice = value;
                RaisePropertyChanged(() => IsEditDevice);
            }
        }

        /// <summary>
        /// A public field, so the handler can be attached or replaced after construction.
        /// </summary>
        public IRecyclerItem RecyclerItem;

        /// <summary>
        /// Reports only the user Id; RecyclerItem must not be null.
        /// </summary>
        public void EditUser()
        {
            // Only the Id leaves the row; the handler has to look up anything else about the user
            // itself.
            RecyclerItem.OnClick(Id);
        }
    }
}
