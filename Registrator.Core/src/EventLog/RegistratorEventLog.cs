/*
 * Writes one UserAction/Info entry whenever device settings change. The message holds the current
 * user's name followed by every changed property with its localized name and new value. It uses
 * the EventLogger overload that takes no timestamp.
 */
using Registrator.Core.Helpers;
using Registrator.Core.Localization;

namespace Registrator.Core.EventLog
{
    public class RegistratorEventLog : IRegistratorEventLog
    {
        public RegistratorEventLog(EventLogger logger)
        {
            _logger = logger;
        }

        private EventLogger _logger;
        public void LogSettingsChanged(PropertyWrapper<RegistratorProperty>[] properties)
        {
            var user = _logger.GetCurrentUser();
            _logger.Log(EventCategory.UserAction, EventType.Info, "Пользователь \"" + user.userName + "\" изменил настройки прибора: " + PropertiesToString(properties), 0, user.id, user.userName);
        }


        /// <summary>
        /// Each property becomes " [name: "value"] " with a space on both sides, so neighbouring
        /// entries end up separated by two spaces. An empty array gives an empty string, and the
        /// message then ends right after the colon.
        /// </summary>
        string PropertiesToString(PropertyWrapper<RegistratorProperty>[] properties)
        {
            var text = "";
            foreach (var prop in properties)
            {
                text += " [" + prop.Property.GetLocale() + ": \"" + prop.Value + "\"] ";
            }

            return text;
        }
    }
}
