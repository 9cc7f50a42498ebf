/*
 * Writes fixed-text Info entries for reboot, shutdown and startup, each stamped with the current
 * user and channel 0.
 */
using Registrator.Core.Helpers;

namespace Registrator.Core.EventLog
{
    public class SystemLog : ISystemLog
    {
        public SystemLog(EventLogger log)
        {
            _log = log;
        }

        private EventLogger _log;
        public void LogReboot()
        {
            var user = _log.GetCurrentUser();
            _log.Log(EventCategory.UserAction, EventType.Info, "Перезагрузка", 0, user.id, user.userName);
        }

        public void LogShutDown()
        {
            var user = _log.GetCurrentUser();
            _log.Log(EventCategory.UserAction, EventType.Info, "Выключение", 0, user.id, user.userName);
        }

        public void LogStart()
        {
            var user = _log.GetCurrentUser();
            // Startup is filed under System. Reboot and shutdown are filed under UserAction.
            _log.Log(EventCategory.System, EventType.Info, "Регистратор запущен", 0, user.id, user.userName);
        }
    }
}
