/*
 * Writes Russian-language journal entries for user actions on modules and their parameters through
 * the shared EventLogger. Each method reads the current user from the logger, builds the message
 * by string concatenation and logs it as UserAction/Info. Edit methods take the change lists
 * produced by DeviceSettingsHelper.CheckChanges. They render those lists with one of two
 * PropertiesToString overloads, which differ only in the property enum type.
 */
using Registrator.Core.Localization;
using System.Linq;

namespace Registrator.Core.EventLog
{
    public class DeviceEventLog : IDeviceEventLog
    {
        private EventLogger _log;

        public DeviceEventLog(EventLogger log)
        {
            _log = log;
        }

        public void LogAdd(string name)
        {
            var (id, userName) = _log.GetCurrentUser();
            // Module events are not tied to a channel, so channel number 0 is passed for every
            // entry in this class.
            _log.Log(EventCategory.UserAction, EventType.Info, 
                "Пользователь \"" + userName + "\" добавил модуль \"" + name + "\"",
                0,
                id,
                userName);
        }

        public void LogDelete(string name)
        {
            var (id, userName) = _log.GetCurrentUser();
            _log.Log(EventCategory.UserAction, EventType.Info, 
                "Пользователь \"" + userName + "\" удалил модуль \"" + name + "\"",
                0,
                id,
                userName);
        }

        public void LogEdit(string name, PropertyWrapper<DeviceProperty>[] properties)
        {
            // No changed properties means no entry; the array comes from CheckChanges, which
            // returns an empty array when nothing differs.
            if (!properties.Any()) return;

            var (id, userName) = _log.GetCurrentUser();
            _log.Log(EventCategory.UserAction, EventType.Info, 
                "Пользователь \"" + userName + "\" изменил настройки модуля \"" + name + "\": " + PropertiesToString(properties),
                0,
                id,
                userName);
        }

        public void LogAddParameter(string deviceName, string address)
        {
            var (id, userName) = _log.GetCurrentUser();
            _log.Log(EventCategory.UserAction, EventType.Info,
                "Пользователь \"" + userName + "\" добавил параметр с адресом \"" + address + "\" в модуль \"" + deviceName + "\"",
                0,
                id,
                userName);
        }

        public void LogDeleteParameter(string deviceName, string address)
        {
            var (id, userName) = _log.GetCurrentUser();
            _log.Log(EventCategory.UserAction, EventType.Info, 
                "Пользователь \"" + userName + "\" удалил параметр с адресом \"" + address + "\" в модуль \"" + deviceName + "\"",
                0,
                id,
                userName);
        }

        public void LogEditParameter(string deviceName, PropertyWrapper<ParameterProperty>[] properties)
        {
            // Same early return as LogEdit, for parameter edits; the message names the module but
            // not the parameter address.
            if (!properties.Any()) return;
            
            var (id, userName) = _log.GetCurrentUser();
            _log.Log(EventCategory.UserAction, EventType.Info, 
                "Пользователь \"" + userName + "\" изменил параметр модуля: \"" + deviceName + "\": " + PropertiesToString(properties), 
                0,
                id,
                userName);
        }

        /// <summary>
        /// Same format as ChannelEventLog: each change is rendered as " [locale name: "value"] ",
        /// and the blocks are concatenated in array order.
        /// </summary>
        private string PropertiesToString(PropertyWrapper<DeviceProperty>[] properties)
        {
            string result = "";

            foreach (var property in properties)
            {
                result += $" [{property.Property.GetLocale()}: \"{property.Value}\"] ";
            }

            return result;
        }

        /// <summary>
        /// Overload for parameter properties, needed because PropertyWrapper&lt;T&gt; is typed by
        /// the property enum; the output format is identical.
        /// </summary>
        private string PropertiesToString(PropertyWrapper<ParameterProperty>[] properties)
        {
            string result = "";

            foreach(var property in properties)
            {
                result += $" [{property.Property.GetLocale()}: \"{property.Value}\"] "; 
            }

            return result;
        }
    }
}
