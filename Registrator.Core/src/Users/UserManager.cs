/*
 * Manages user accounts kept in a user database and tracks which user is current and whether they
 * are logged in. It persists that pair as JSON through the file service so it survives restarts.
 * The constructor makes sure an account with the admin login exists, creating it with every
 * permission bit set, then restores the saved state. Permissions are stored as a bit mask in the
 * database and exposed as a Permission list on User. Add, edit and delete require the current user
 * to hold UserManagment, and changes raise ActualUserChanged or PasswordChanged and go to the
 * optional event log set by Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Jalmenex.Base;
using Jalmenex.Base.Extensions;
using Registrator.Core.EventLog;
using Registrator.Core.Service;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;

namespace Registrator.Core.Users
{
    public class UserManager : IUserManager
    {
        /// <summary>
        /// Fires on login through SetUser and when the current user's own record is edited.
        /// </summary>
        public event EventHandler<User> ActualUserChanged;
        public event EventHandler<User> PasswordChanged;



        private IUserDbManager _userDbManager;
        private IFileService _fileService;

        /// <summary>
        /// Stays null until Init is called; every logging call uses ?. so nothing is logged before
        /// then.
        /// </summary>
        private IUserEventlog _logger;

        public User ActualUser { get; private set; }
        public bool IsLogged { get; private set; }

        /// <summary>
        /// Display name written to the admin record when it is created or its password is reset.
        /// </summary>
        private readonly string _adminName;

        private string ADMIN_DEFAULT_PASSWORD { get; }
        private string ADMIN_LOGIN { get; } = "admin";

        /// <summary>
        /// File holding the persisted current-user state, written by SaveState and read by
        /// LoadState.
        /// </summary>
        private string fileName = "activeUser.json";


        public UserManager(IUserDbManager userDbManager, IFileService fileService, string adminName,  string adminDefaultPassword)
        {
            _userDbManager = userDbManager;
            _fileService = fileService;
            _adminName = adminName;
            ADMIN_DEFAULT_PASSWORD = adminDefaultPassword;

            // A null or empty argument is replaced by a built-in fallback, so the admin is never
            // created with an empty password from here.
            if(string.IsNullOrEmpty(ADMIN_DEFAULT_PASSWORD))
                ADMIN_DEFAULT_PASSWORD = "bq123ty";


            // GetAdmin errors both when no admin row exists and when the user list cannot be read,
            // so either case leads to a create attempt. After a successful create the admin
            // becomes the saved user, logged out.
            if (GetAdmin().IsError)
            {
                var result = CreateAdmin(adminName, ADMIN_DEFAULT_PASSWORD);
                if(result.IsError==false)
                    SaveState(result.Data.Id, false);
                else
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception(result.Message));
            }



            // With a missing or unreadable state file LoadState yields id 0 and not logged, and
            // ActualUser is taken from GetUser(0).Data.
            var state = LoadState();
            ActualUser = GetUser(state.userId).Data;
            IsLogged = state.isLogged;
        }

        public void Init(IUserEventlog logger)
        {
            _logger = logger;
        }


        /// <summary>
        /// Finds the admin by exact login match among all users; a failed read is reported as
        /// NoPermissions and a missing admin as NotFound.
        /// </summary>
        public Jalmenex.Base.Result<User, UserManagmentError> GetAdmin()
        {
            OpenDbIfNeed();
           var users = _userDbManager.GetAll();
           if (users.IsError)
            return new Result<User, UserManagmentError>(UserManagmentError.NoPermissions, users.Message);

            var admin = users.Data.FirstOrDefault(x => x.Login == ADMIN_LOGIN);
            if (admin != null)
            {
                
                return new Result<User, UserManagmentError>(FromDb(admin));
            }

            return new Result<User, UserManagmentError>(UserManagmentError.NotFound, "not found");
        }

        private Jalmenex.Base.Result<User, UserManagmentError> CreateAdmin(string name, string password)
        {
            OpenDbIfNeed();
            // The login is fixed to ADMIN_LOGIN; the record is then read back by the returned id
            // so the caller gets the stored User.
            var result = _userDbManager.Create(new Registrator.DAL.Db.Models.UserData(ADMIN_LOGIN, name, string.Empty,  password, AllPermissions()));
            if (result.IsError)
                return new Result<User, UserManagmentError>(UserManagmentError.InternalError, result.Message);
            var admin = GetUser(result.Data);
            if (admin.IsError)
                return new Result<User, UserManagmentError>(UserManagmentError.NotFound, admin.Message);
            return new Result<User, UserManagmentError>(admin.Data);
        }

        /// <summary>
        /// Rewrites the admin record with the given password and all permissions, re-reads it,
        /// raises PasswordChanged, and makes the admin the current logged-in user through SetUser.
        /// The returned value is the database edit result; if the admin cannot be found, its error
        /// code is passed back as an int.
        /// </summary>
        public Jalmenex.Base.Result<int> ResetAdminPassword(string password)
        {
            var admin = GetAdmin();
            if (admin.IsError == false)
            {
                var result = _userDbManager.Edit(new Registrator.DAL.Db.Models.UserData(admin.Data.Id, ADMIN_LOGIN, _adminName, string.Empty, password, AllPermissions()));
                var adminNew = GetAdmin();
                if(adminNew.IsError==false)
                    PasswordChanged?.Invoke(this, adminNew.Data);
                _logger?.ResetAdminPassword();
                SetUser(adminNew.Data);
                return result;
            }
            return new Result<int>((int)admin.ErrorCode, admin.Message);
        }

        /// <summary>
        /// Deletes every user except the admin and resets the admin password to the default.
        /// Because ResetAdminPassword logs the admin in, the final LogOut leaves the admin as
        /// current user but logged out.
        /// </summary>
        public Jalmenex.Base.Result<bool> SetDefault()
        {
            OpenDbIfNeed();
            var adminResult = GetAdmin();
            if (adminResult.IsError)
                return new Result<bool>(true, 1, adminResult.Message, false);
           var list = _userDbManager.GetAll();
            if(list.IsError)
                return new Result<bool>(true, 1, list.Message, false);
            foreach (var item in list.Data)
            {
                if(item.Id != adminResult.Data.Id)
                _userDbManager.Remove(item.Id);
            }
            ResetAdminPassword(ADMIN_DEFAULT_PASSWORD);
            LogOut();
            return new Result<bool>(true);
        }

        /// <summary>
        /// A failed read gives an empty array rather than an error.
        /// </summary>
        public IReadOnlyList<User> GetUsers()
        {
            OpenDbIfNeed();
            Result<IEnumerable<IUserData>> result = _userDbManager.GetAll();
            if (result.IsError)
                return new User[] { };
            return result.Data.Select(x => FromDb(x)).ToArray();
        }

        public Result<User> GetUser(int id)
        {
            OpenDbIfNeed();
            var result =  _userDbManager.Get(id);
            if(result.IsError)
                return new Result<User>(result.ErrorCode, result.Message);
            return new Result<User>(FromDb(result.Data));
        }

        public Result<bool, UserManagmentError> AddUser(string name, string password, IReadOnlyList<Permission> permissions)
        {
            OpenDbIfNeed();

            // The ?. together with != true means a null ActualUser is refused the same way as one
            // lacking the permission.
            if (ActualUser?.Permissions.Contains(Permission.UserManagment) != true)
                return new Result<bool, UserManagmentError>(UserManagmentError.NoPermissions, "no permission");
            // Bit layout shared with EditUser and FromDb: bit 0 UserManagment, bit 1
            // DeviceManagment, bit 2 ChannelManagment, bit 3 RegistratorManagment. For example,
            // ChannelManagment plus UserManagment sets bits 2 and 0 only.
            int access = 0;
            access = access.SetBit(2, permissions.Contains(Permission.ChannelManagment));
            access = access.SetBit(1, permissions.Contains(Permission.DeviceManagment));
            access = access.SetBit(3, permissions.Contains(Permission.RegistratorManagment));
            access = access.SetBit(0, permissions.Contains(Permission.UserManagment));

            // The duplicate-name check runs only when the list can be read; otherwise creation
            // goes ahead without it.
            var all = _userDbManager.GetAll();
            if(!all.IsError)
                if (all.Data.Any(x => x.Name == name))
                    return new Result<bool, UserManagmentError>(UserManagmentError.ConflictName, "user already exist");

            // The name is stored as both login and name.
            var result = _userDbManager.Create(new Registrator.DAL.Db.Models.UserData(name, name, string.Empty, password, access));
            if (result.IsError)
                return new Result<bool, UserManagmentError>(UserManagmentError.ConflictName, "user already exist");

            var id = result.Data;
            var user = _userDbManager.Get(id);
            if(user.IsError)
                return new Result<bool, UserManagmentError>(UserManagmentError.NotFound, user.Message);
            // Reads the new row back so the log receives the user as stored.
            _logger?.LogAddUser(FromDb(user.Data));
            return new Result<bool, UserManagmentError>(true);
        }

        public Result<bool, UserManagmentError> DeleteUser(int id)
        {
            if (ActualUser.Permissions.Contains(Permission.UserManagment) != true)
                return new Result<bool, UserManagmentError>(UserManagmentError.NoPermissions, "no permission");
            // The user is read before removal so its name is still available for the log. True is
            // returned even when Remove fails, and only a successful removal is logged.
            var user = _userDbManager.Get(id);
            if(user.IsError)
                return new Result<bool, UserManagmentError>(UserManagmentError.NotFound, user.Message);
            var result = _userDbManager.Remove(id);
            if(result.IsError!=true)
                _logger?.LogDeleteUser(user.Data.Name);
            return new Result<bool, UserManagmentError>(true);
        }


        public Result<bool, UserManagmentError> EditUser(int id, string name, string password, IReadOnlyList<Permission> permissions)
        {
            OpenDbIfNeed();
            if (ActualUser.Permissions.Contains(Permission.UserManagment) != true)
                return new Result<bool, UserManagmentError>(UserManagmentError.NoPermissions, "no permission");
            var oldUserResult = _userDbManager.Get(id);
            if(oldUserResult.IsError)
                return new Result<bool, UserManagmentError>(UserManagmentError.NotFound, oldUserResult.Message);


            var all = _userDbManager.GetAll();
            // A name clash with the edited user itself is allowed, so keeping the same name
            // passes.
            if (!all.IsError && all.Data.Any(x => x.Name == name && x.Id != oldUserResult.Data.Id))
                return new Result<bool, UserManagmentError>(UserManagmentError.ConflictName, "user already exist");

            // Snapshot taken before the edit, used to detect a password change and for the edit
            // log.
            var oldUser = FromDb(oldUserResult.Data);

          
            int access = 0;
            access = access.SetBit(2, permissions.Contains(Permission.ChannelManagment));
            access = access.SetBit(1, permissions.Contains(Permission.DeviceManagment));
            access = access.SetBit(3, permissions.Contains(Permission.RegistratorManagment));
            access = access.SetBit(0, permissions.Contains(Permission.UserManagment));


            // Success is judged by whether the row can be read back afterwards, not by this edit
            // result.
            var result = _userDbManager.Edit(new Registrator.DAL.Db.Models.UserData(id, name, name, string.Empty, password, access));

            var userNew = _userDbManager.Get(id);
            if(userNew.IsError)
                return new Result<bool, UserManagmentError>(UserManagmentError.NotFound, userNew.Message);
            
            
            // Editing the signed-in user's own record refreshes ActualUser and raises
            // ActualUserChanged before any PasswordChanged.
            if (id == ActualUser.Id)
            {
                ActualUser = FromDb(userNew.Data);
                ActualUserChanged?.Invoke(this, ActualUser);
            }
            var newUser = FromDb(userNew.Data);

            // Compares the stored password values before and after, so PasswordChanged fires only
            // when the value actually differs.
            if (oldUser.Password != newUser.Password)
            {
                PasswordChanged?.Invoke(this, newUser);
            }
            _logger?.LogEditUser(oldUser, newUser);
            return new Result<bool, UserManagmentError>(true);
        }
        
        /// <summary>
        /// The state is saved before the event fires and the login is logged. ActualUser.Id is read
        /// here, so user must be non-null.
        /// </summary>
        public void SetUser(User user)
        {
            ActualUser = user;
            IsLogged = true;
            SaveState(ActualUser.Id, IsLogged);
            ActualUserChanged?.Invoke(this, user);
            _logger?.LogIn(ActualUser.Name);
        }




        #region Helpers

        /// <summary>
        /// Reads back the same four bits that AddUser and EditUser write. The last constructor
        /// argument is false only for the admin login, compared ignoring case.
        /// </summary>
        private User FromDb(IUserData data)
        {
            var permissions = new List<Permission>();
            if (data.Access.GetBit(2))
                permissions.Add(Permission.ChannelManagment);
            if (data.Access.GetBit(1))
                permissions.Add(Permission.DeviceManagment);
            if (data.Access.GetBit(3))
                permissions.Add(Permission.RegistratorManagment);
            if (data.Access.GetBit(0))
                permissions.Add(Permission.UserManagment);
            return new User(data.Id, data.Name, data.Password, permissions, data.Login.ToLower() != ADMIN_LOGIN.ToLower());
        }

        #endregion

        /// <summary>
        /// Only the flag changes; ActualUser stays set, so its id is still saved and restored on
        /// the next start.
        /// </summary>
        public void LogOut()
        {
            IsLogged = false;
            SaveState(ActualUser.Id, IsLogged);

            _logger?.LogOut(ActualUser.Name);
        }


        private bool OpenDbIfNeed()
        {
            if (_userDbManager.IsClosed())
                _userDbManager.Open();
            return true;
        }

        private int AllPermissions()
        {
            // 255 sets bits 0 through 7, covering all four permission bits used by FromDb.
            return 255;
        }

        #region TmpLog
        /// <summary>
        /// Any exception is tracked and swallowed, so a failed save does not stop login, logout or
        /// construction.
        /// </summary>
        private void SaveState(int userId, bool isLogged)
        {
            try
            {
                _fileService.Save(fileName, JsonConvert.SerializeObject(new ActiveUserState()
                {
                    Id = userId,
                    IsLogged = isLogged
                }));
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Any failure falls back to id 0 and not logged, including a missing file or a null
        /// deserialization result, which throws at state.Id and is caught.
        /// </summary>
        private (int userId, bool isLogged) LoadState()
        {
            try
            {
                var state = JsonConvert.DeserializeObject<ActiveUserState>(_fileService.Load(fileName));
                return (state.Id, state.IsLogged);
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                return (0, false);
            }
        }

        #endregion
    }

    /// <summary>
    /// Shape of the persisted state; the attributes map the properties to the JSON keys id and
    /// is_logged.
    /// </summary>
    public class ActiveUserState
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("is_logged")]
        public bool IsLogged { get; set; }
    }
}
