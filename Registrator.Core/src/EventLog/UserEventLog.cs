/*
 * Writes UserAction/Info entries for user management and sessions: adding, deleting and editing
 * users, login, logout and admin password reset. Each message names the acting user taken from
 * EventLogger.GetCurrentUser, and that user's id and name are attached to the entry. Channel 0 is
 * used because these events concern no channel.
 */
using Registrator.Core.EventLog;
using Registrator.Core.Users;

namespace Registrator.Core.EventLog
{
    public class UserEventLog : IUserEventlog
    {
        private EventLogger _log;
        public UserEventLog(EventLogger log)
        {
            _log = log;
        }
        public void LogAddUser(User user)
        {
            var currentUser = _log.GetCurrentUser();
            string message = "Пользователь \"" + currentUser.userName + "\" добавил пользователя \"" + user.Name + "\"";
            _log.Log(EventCategory.UserAction, EventType.Info, message, 0, currentUser.id, currentUser.userName);
        }

        public void LogDeleteUser(string name)
        {
            var user = _log.GetCurrentUser();
            string message = "Пользователь \"" + user.userName + "\" удалил пользователя \"" + name + "\"";
            _log.Log(EventCategory.UserAction, EventType.Info, message, 0, user.id, user.userName);
        }

        public void LogEditUser(User oldUser, User newUser)
        {
            var user = _log.GetCurrentUser();
            // Only the old user's name goes into the message. Nothing from newUser is written, so
            // a rename shows only the previous name.
            string message = "Пользователь \"" + user.userName + "\" изменил настройки пользователя \"" + oldUser.Name + "\"";
            _log.Log(EventCategory.UserAction, EventType.Info, message, 0, user.id, user.userName);
        }

        public void LogIn(string name)
        {
            var user = _log.GetCurrentUser();
            // The name in the message comes from the argument, while the id and user name fields
            // come from GetCurrentUser. The two can differ, depending on whether the caller logs
            // this before or after the session switches.
            string message = "Пользователь \"" + name + "\" авторизовался";
            _log.Log(EventCategory.UserAction, EventType.Info, message, 0, user.id, user.userName);
        }

        public void LogOut(string name)
        {
            var user = _log.GetCurrentUser();
            // Like LogIn, the text names the argument, while the stored id and name fields are
            // whatever GetCurrentUser returns at this moment.
            string message = "Пользователь \"" + name + "\" завершил сеанс";
            _log.Log(EventCategory.UserAction, EventType.Info, message, 0, user.id, user.userName);
        }

        public void ResetAdminPassword()
        {
            var user = _log.GetCurrentUser();
            // The message names no user. The acting user is recorded only through the id and name
            // fields.
            string message = "Выполнен сброс пароля администратора";
            _log.Log(EventCategory.UserAction, EventType.Info, message, 0, user.id, user.userName);
        }
    }
}
