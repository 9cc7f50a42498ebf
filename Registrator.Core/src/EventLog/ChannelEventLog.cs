/*
 * Turns user actions on channels and their relays into Russian-language journal entries written
 * through the shared EventLogger. Each public method reads the current user from the logger and
 * passes the message to EventLogger.Log with category UserAction, type Info, the channel number
 * and that user's id and name; the logger stores the entry and raises OnNewEvent. LogEdit reads
 * the user only after its change list proves non-empty. It formats change lists, such as those the
 * CheckChanges helpers build, into the message.
 */
using Registrator.Core.Localization;
using System.Linq;

namespace Registrator.Core.EventLog
{
    public class ChannelEventLog : IChannelEventLog
    {
        private EventLogger _log;

        public ChannelEventLog(EventLogger log)
        {
            _log = log;
        }

        public void LogAdd(byte channelNumber, string channelName)
        {
            // The user is fetched once per call, so the name in the message text and the stored
            // user id and name agree for this entry.
            var (id, name) = _log.GetCurrentUser();
            _log.Log(EventCategory.UserAction, EventType.Info,
                  $"Пользователь \"{name}\" добавил канал №{channelNumber} с именем \"{channelName}\"",
                  channelNumber,
                  id,
                  name);

        }

        public void LogDelete(byte channelNumber, string channelName)
        {
            var (id, name) = _log.GetCurrentUser();
            _log.Log(EventCategory.UserAction, EventType.Info,
                $"Пользователь \"{name}\" удалил канал №{channelNumber} с именем \"{channelName}\"",
                channelNumber,
                id,
                name);

        }

        public void LogEdit(byte channelNumber, PropertyWrapper<ChannelProperty>[] properties)
        {
            // An empty change list writes nothing, so saving an unchanged channel leaves no entry;
            // a null array makes Any throw ArgumentNullException.
            if (!properties.Any()) return;

            var (id, name) = _log.GetCurrentUser();
            _log.Log(EventCategory.UserAction, EventType.Info,
                $"Пользователь \"{name}\" изменил настройки канала №{channelNumber}: {PropertiesToString(properties)}",
                channelNumber,
                id,
                name);
        }

        public void LogRelayAdd(byte channelNumber, string channelName, int relayNumber)
        {
            var (id, name) = _log.GetCurrentUser();
            _log.Log(EventCategory.UserAction, EventType.Info,
                $"Пользователь \"{name}\" добавил реле №{relayNumber} в канал №{channelNumber} \"{channelName}\"",
                channelNumber,
                id,
                name);
        }

        public void LogRelayDelete(byte channelNumber, string channelName, int relayNumber)
        {
            var (id, name) = _log.GetCurrentUser();
            _log.Log(EventCategory.UserAction, EventType.Info,
                $"Пользователь \"{name}\" удалил реле №{relayNumber} у канала №{channelNumber} \"{channelName}\"",
                channelNumber,
                id,
                name);
        }

        public void LogRelayEdit(byte channelNumber, string channelName, int relayNumber)
        {
            var (id, name) = _log.GetCurrentUser();
            _log.Log(EventCategory.UserAction, EventType.Info,
                $"Пользователь \"{name}\" изменил реле №{relayNumber} у канала №{channelNumber} \"{channelName}\"",
                channelNumber,
                id,
                name);
        }

        private string PropertiesToString(PropertyWrapper<ChannelProperty>[] properties)
        {
            string result = "";

            foreach (var property in properties)
            {
                // Each property becomes a space-padded block of its localized name and quoted
                // value; two changes give " [A: "x"]  [B: "y"] ", with a double space between
                // blocks.
                result += $" [{property.Property.GetLocale()}: \"{property.Value}\"] ";
            }

            return result;
        }
    }
}
