/*
 * Turns device and user events into Russian-language journal entries and writes each one through
 * the shared EventLogger. Every method first asks the logger for the current user, then passes a
 * timestamp, category, event type, message, channel number and that user's id and name to one of
 * the logger's Log overloads. Channel events pass the channel number, while system and power
 * events pass 0. The alarm-style methods return the message together with its category and type,
 * so the caller gets exactly what was stored. The private GetLocale overloads convert error enums
 * into readable text, and any value they do not list gets a generic fallback.
 */
using Registrator.Core.Communication;
using Registrator.Core.Usb;
using System;
using System.Collections.Generic;

namespace Registrator.Core.EventLog
{
    /// <summary>
    /// Журнал событий
    /// </summary>
    public class MainEventLog : IMainEventLog
    {
        /// <summary>
        /// Журнал событий
        /// </summary>
        public MainEventLog(EventLogger log)
        {
            _log = log;
        }
        EventLogger _log;

        /// <summary>
        /// Builds the message from the limit that was crossed: Max gives the upper alarm limit text
        /// and Min gives the lower. For any other AlarmWarningType the message stays empty, but an
        /// entry is still written and returned. Category is Channel and type is Alarm.
        /// </summary>
        public (string, EventCategory, EventType) LogAlarm(DateTime dt, byte channelNumber, string channelName, AlarmWarningType type, string actualValue, string range)
        {
            var user = _log.GetCurrentUser();
            var msg = "";
            switch (type)
            {
                case AlarmWarningType.Max:
                    msg = $@"Выход за верхнюю аварийную границу по каналу №{channelNumber} ""{channelName}""";
                    break;
                case AlarmWarningType.Min:
                    msg = $@"Выход за нижнюю аварийную границу по каналу №{channelNumber} ""{channelName}""";
                    break;
                default:
                    break;
            }
            // Category and type are kept in locals so the exact values passed to Log are also the
            // ones returned in the tuple.
            var category = EventCategory.Channel;
            var eventType = EventType.Alarm;
            _log.Log(dt, category, eventType, msg, channelNumber, user.id, user.userName);
            return (msg, category, eventType);
        }

        public void LogAlarmMute(byte channelNumber, string channelName, AlarmWarningType type)
        {
        }

        /// <summary>
        /// The error is converted to text with GetLocale(CommunicationErrors), and the parameter
        /// address is printed as a decimal number. For example, ConnectionError on address 40
        /// writes the "no response" text together with address "40".
        /// </summary>
        public (string, EventCategory, EventType) LogCommunicationError(DateTime dt, byte channelNumber, string channelName, ushort address, CommunicationErrors error)
        {
            var user = _log.GetCurrentUser();
            var msg = $@"Ошибка обмена (""{GetLocale(error)}"") по каналу №{channelNumber} ""{channelName}"" Адрес параметра: ""{address}""";
            var category = EventCategory.Channel;
            var eventType = EventType.Alarm;
            _log.Log(dt, category, eventType, msg, channelNumber, user.id, user.userName);

            return (msg, category, eventType);
        }

        /// <summary>
        /// The parameter order differs from LogCommunicationError: address comes before channelName
        /// here. Callers passing positional arguments must follow this order. The message names the
        /// output module and the relay number.
        /// </summary>
        public (string, EventCategory, EventType) LogWriteError(DateTime dt, byte channelNumber, ushort address, string channelName, byte relayNumber, CommunicationErrors error)
        {
            var user = _log.GetCurrentUser();
            var msg = $@"Ошибка обмена с модулем вывода: (""{GetLocale(error)}"") по каналу №{channelNumber} ""{channelName}"" Реле №{relayNumber} Адрес параметра: ""{address}""";
            var category = EventCategory.Channel;
            var eventType = EventType.Alarm;
            _log.Log(dt, category, eventType, msg, channelNumber, user.id, user.userName);
            return (msg, category, eventType);
        }

        /// <summary>
        /// Works like LogAlarm with the warning-limit wording, but it logs EventType.Warning and
        /// returns only the message text.
        /// </summary>
        public string LogWarning(DateTime dt, byte channelNumber, string channelName, AlarmWarningType type, string actualValue, string range)
        {
            var user = _log.GetCurrentUser();
            var msg = "";
            switch (type)
            {
                case AlarmWarningType.Max:
                    msg = $@"Выход за верхнюю предупредительную границу по каналу №{channelNumber} ""{channelName}""";
                    break;
                case AlarmWarningType.Min:
                    msg = $@"Выход за нижнюю предупредительную границу по каналу №{channelNumber} ""{channelName}""";
                    break;
                default:
                    break;
            }
            _log.Log(dt, EventCategory.Channel, EventType.Warning, msg, channelNumber, user.id, user.userName);
            return msg;
        }

        /// <summary>
        /// The timestamp comes from DateTime.Now rather than from the caller. The entry records the
        /// acknowledging user's name and quotes the original message. It is stored as
        /// UserAction/Alarm under the given channel.
        /// </summary>
        public void ReadAlarm(string message, string key, byte channelNumber)
        {
            var user = _log.GetCurrentUser();
            _log.Log(DateTime.Now, EventCategory.UserAction, EventType.Alarm, "Пользователь: \"" + user.userName + "\" квитировал: \"" + message + "\"", channelNumber, user.id, user.userName);
        }

        /// <summary>
        /// Delegates to a Log overload that takes the whole model collection along with this
        /// prefix. No timestamp or channel number is supplied at this point.
        /// </summary>
        public void ReadAlarms(IEnumerable<AlarmModel> models)
        {
            var user = _log.GetCurrentUser();
            _log.Log("Пользователь: \"" + user.userName + "\" квитировал: ", EventCategory.UserAction, EventType.Alarm, models, user.id, user.userName);
        }

        /// <summary>
        /// The category comes from the caller, so the closing entry can reuse the category that the
        /// matching Log* method returned, for example Channel or System. The type is always Alarm
        /// and the time is DateTime.Now.
        /// </summary>
        public void UnregisterAlarm(string message, string key, byte channelNumber, EventCategory category)
        {
            var user = _log.GetCurrentUser();
            _log.Log(DateTime.Now, category, EventType.Alarm, "Завершение аварии: \"" + message + "\"", channelNumber, user.id, user.userName);
        }

        public (string, EventCategory, EventType) LogSyncError(DateTime dt, SyncError errorCode)
        {
            var user = _log.GetCurrentUser();
            // The message carries both the numeric enum value and its text. An unlisted SyncError
            // still prints its number next to the fallback text.
            var msg = $"Ошибка синхронизации. Код: {(int)errorCode}, {GetLocale(errorCode)}";
            var category = EventCategory.System;
            var eventType = EventType.Alarm;
            // System-level events are not tied to a channel, so 0 is passed as the channel number.
            _log.Log(dt, category, eventType, msg, 0, user.id, user.userName);
            return (msg, category, eventType);
        }

        public string LogAttachUsbFlashError(DateTime dt, AttachUsbError errorCode)
        {
            var user = _log.GetCurrentUser();
            // AttachUsbError is rendered through its GetLocale overload. Both Undefined and
            // unlisted values produce the same "unknown error" text.
            var msg = "Ошибка монтирования USB накопителя. \"" + GetLocale(errorCode) + "\"";
            _log.Log(dt, EventCategory.System, EventType.Alarm, msg, 0, user.id, user.userName);
            return msg;
        }

        /// <summary>
        /// Power loss is logged as Power/Alarm and returned as a tuple. The matching reconnect in
        /// LogPowerConnected is only Info and returns just the text.
        /// </summary>
        public (string, EventCategory, EventType) LogPowerDisconnect(DateTime dt)
        {
            var user = _log.GetCurrentUser();
            var msg = "Сетевое питание отключено";
            var category = EventCategory.Power;
            var eventType = EventType.Alarm;
            _log.Log(dt, category, eventType, msg, 0, user.id, user.userName);
            return (msg, category, eventType);
        }

        public string LogPowerConnected(DateTime dt)
        {
            var user = _log.GetCurrentUser();
            var msg = "Сетевое питание подключено";
            _log.Log(dt, EventCategory.Power, EventType.Info, msg, 0, user.id, user.userName);
            return msg;
        }

        /// <summary>
        /// USB attach and detach are filed under UserAction with type Info, not under System.
        /// </summary>
        public string LogUsbAttached(DateTime dt)
        {
            var user = _log.GetCurrentUser();
            var msg = "USB накопитель подключен";
            _log.Log(dt, EventCategory.UserAction, EventType.Info, msg, 0, user.id, user.userName);
            return msg;
        }

        public string LogUsbDetached(DateTime dt)
        {
            var user = _log.GetCurrentUser();
            var msg = "USB накопитель отключен";
            _log.Log(dt, EventCategory.UserAction, EventType.Info, msg, 0, user.id, user.userName);
            return msg;
        }

        /// <summary>
        /// This is the sync error for a drive removed without safe ejection. It is logged as
        /// System/Alarm like LogSyncError, but with fixed text and no code.
        /// </summary>
        public (string, EventCategory, EventType) LogUsbNotSyncByDetach(DateTime dt)
        {
            var user = _log.GetCurrentUser();
            var msg = "Ошибка синхронизации. USB накопитель извлечен без безопасного извлечения.";
            var category = EventCategory.System;
            var eventType = EventType.Alarm;
            _log.Log(dt, category, eventType, msg, 0, user.id, user.userName);
            return (msg, category, eventType);
        }

        /// <summary>
        /// Export and import use DateTime.Now and channel 0, and they quote the file name as
        /// passed.
        /// </summary>
        public void ExportSettings(string fileName)
        {
            var user = _log.GetCurrentUser();
            var msg = "Настройки экспортированы в файл \"" + fileName + "\"";
            var category = EventCategory.UserAction;
            var eventType = EventType.Info;
            _log.Log(DateTime.Now, category, eventType, msg, 0, user.id, user.userName);
        }

        public void ImportSettings(string fileName)
        {
            var user = _log.GetCurrentUser();
            var msg = "Настройки импортированы из файла \"" + fileName + "\"";
            var category = EventCategory.UserAction;
            var eventType = EventType.Info;
            _log.Log(DateTime.Now, category, eventType, msg, 0, user.id, user.userName);
        }

        /// <summary>
        /// ChannelAdded_NoData and ChannelRemoved_NoData map to the same "no data" text. Any enum
        /// value not listed falls to the default and gets the unknown-error text.
        /// </summary>
        string GetLocale(CommunicationErrors error)
        {
            switch (error)
            {
                case CommunicationErrors.None:
                    return "Нет ошибки";
                case CommunicationErrors.Undefined:
                    return "Внутренняя ошибка";
                case CommunicationErrors.JalmenexSensorError:
                    return "Обрыв датчика";
                case CommunicationErrors.ChannelAdded_NoData:
                    return "Нет данных";
                case CommunicationErrors.ChannelRemoved_NoData:
                    return "Нет данных";
                case CommunicationErrors.ConvertError:
                    return "Ошибка преобразования данных";
                case CommunicationErrors.ModbusSlaveException:
                    return "Modbus устройство вернуло ошибку";
                case CommunicationErrors.InvalidRequest:
                    return "Ошибка запроса";
                case CommunicationErrors.InterfaceNotImplemented:
                    return "Ошибка периферии";
                case CommunicationErrors.ConnectionError:
                    return "Нет ответа";
                default:
                    return "Неизвестная ошибка";
            }
        }

        string GetLocale(AttachUsbError error)
        {
            switch (error)
            {
                case AttachUsbError.Undefined:
                    return "Неизвестная ошибка";
                case AttachUsbError.FormatNotsupported:
                    return "Неподдерживаемый формат";
                default:
                    return "Неизвестная ошибка";
            }
        }

        /// <summary>
        /// Only NoSyncTarget and InternalError have their own text. Every other value returns the
        /// unknown-error text.
        /// </summary>
        string GetLocale(SyncError error)
        {
            switch (error)
            {
                case SyncError.NoSyncTarget:
                    return "Отсутствует USB накопитель";
                case SyncError.InternalError:
                    return "Ошибка записи";
                default:
                    return "Неизвестная ошибка";
            }
        }
    }
}
