/*
 * Composes and records the registrator's operational events: communication and relay write errors,
 * alarms and warnings, alarm muting and acknowledgement, USB flash and sync events, and power loss
 * and return. Methods that return a tuple hand back the composed message together with its
 * category and severity. The other methods return only the message text or nothing. ExportSettings
 * and ImportSettings move settings through a file without adding an event.
 */
using Registrator.Core.Communication;
using Registrator.Core.Models;
using Registrator.Core.Usb;
using System;

namespace Registrator.Core.EventLog {
    public interface IMainEventLog {
        (string message, EventCategory category, EventType type) LogCommunicationError(DateTime dt, byte channelNumber, string channelName, ushort address, CommunicationErrors error);
        (string message, EventCategory category, EventType type) LogWriteError(DateTime dt, byte channelNumber, ushort address, string channelName, byte relayNumber, CommunicationErrors error);
        (string message, EventCategory category, EventType type) LogAlarm(DateTime dt, byte channelNumber, string channelName, AlarmWarningType type, string actualValue, string range);
        /// <summary>
        /// Unlike LogAlarm, returns only the message text, with no category or severity.
        /// </summary>
        string LogWarning(DateTime dt, byte channelNumber, string channelName, AlarmWarningType type, string actualValue, string range);
        void LogAlarmMute(byte channelNumber, string channelName, AlarmWarningType type);
        void ReadAlarm(string message, string key, byte channelNumber);
        void ReadAlarms(System.Collections.Generic.IEnumerable<AlarmModel> models);
        void UnregisterAlarm(string message, string key, byte channelNumber, EventCategory category);
        (string message, EventCategory category, EventType type) LogSyncError(DateTime dt, SyncError errorCode);
        /// <summary>
        /// Attach and detach return only text, but a detach that left data unsynced returns the
        /// full tuple.
        /// </summary>
        string LogUsbAttached(DateTime dt);
        string LogUsbDetached(DateTime dt);
        (string message, EventCategory category, EventType type) LogUsbNotSyncByDetach(DateTime dt);
        string LogAttachUsbFlashError(DateTime dt, AttachUsbError errorCode);
        (string message, EventCategory category, EventType type) LogPowerDisconnect(DateTime dt);
        string LogPowerConnected(DateTime dt);

        /// <summary>
        /// Экспортируем настройки в файл, без добавления в события.
        /// </summary>     
        /// <param name="fileName"> Название файла. </param>
        void ExportSettings(string fileName);

        /// <summary>
        /// Импорт настроек из файла, без добавления в события. 
        /// </summary>
        void ImportSettings(string fileName);
    }
}
