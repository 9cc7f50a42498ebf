/*
 * Turns enum values and booleans into Russian display text. Every converter is an extension method
 * named GetLocale, so the overload is chosen by the argument's static type. Most switches fall
 * back to the enum member name via ToString("G"), so a member without a caption still shows its
 * identifier. The export format converter instead falls back to a fixed caption.
 */
using Registrator.Core.EventLog;
using Registrator.Core.Helpers;
using Registrator.Core.Settings;
using System;

namespace Registrator.Core.Localization
{
    /// <summary>
    /// Конверт параметров в Текст
    /// </summary>
    public static class LocaleExtension
    {
        #region DeviceProperty

        /// <summary>
        /// Возвращает свойства DeviceProperty на русском языке
        /// </summary>
        /// <param name="property">Параметр для преобразования</param>
        /// <returns>Данные на русском языке</returns>
        public static string GetLocale(this DeviceProperty property)
        {
            // ToString("G") gives the member name, or the number for a value with no defined
            // member, so an unknown value yields text instead of throwing.
            switch (property)
            {
                case DeviceProperty.Name: return "Имя";
                case DeviceProperty.Protocol: return "Протокол";
                case DeviceProperty.NetworkAddress: return "Сетевой адрес";
                case DeviceProperty.ModbusAddress: return "Modbus Адрес";
                case DeviceProperty.Speed: return "Скорость";
                case DeviceProperty.PortSettings: return "Настройка порта";
                case DeviceProperty.ReadTimeout: return "Таймаут";
                case DeviceProperty.ParameterAdded: return "Добавлен параметр";
                case DeviceProperty.ParameterRemoved: return "Удален параметр";
                case DeviceProperty.ParameterEdited: return "Изменен параметр";
                default: return property.ToString("G");
            }
        }

        #endregion

        #region ParameterProperty

        /// <summary>
        /// Возвращает свойства ParameterProperty на русском языке
        /// </summary>
        /// <param name="property">Параметр для преобразования</param>
        /// <returns>Данные на русском языке</returns>
        public static string GetLocale(this ParameterProperty property)
        {
            switch (property)
            {
                case ParameterProperty.Name: return "Имя";
                case ParameterProperty.Address: return "Адрес";
                case ParameterProperty.Format: return "Формат данных";
                case ParameterProperty.ReadFunction: return "Функция чтения";
                case ParameterProperty.RegisterLeastByteFirst: return "Порядок байт";
                case ParameterProperty.LeastRegisterFirst: return "Порядок регистров";
                case ParameterProperty.Multiplier: return "Множитель";
                case ParameterProperty.Precision: return "Точность";
                default: return property.ToString("G");
            }
        }
        #endregion

        #region ChannleProperty

        /// <summary>
        /// Возвращает свойства ChannleProperty на русском языке
        /// </summary>
        /// <param name="property">Параметр для преобразования</param>
        /// <returns>Данные на русском языке</returns>
        public static string GetLocale(this ChannelProperty property)
        {
            // Value and enable members share captions; for example, both AlarmMaxValue and
            // AlarmMaxEnable give "Макс. Авар.". Entries from ChannelSettingsHelper are therefore
            // told apart by their value: a number for a limit, on/off text for an enable flag.
            switch (property)
            {
                case ChannelProperty.Name: return "Имя";
                case ChannelProperty.Number: return "Номер";
                case ChannelProperty.Color: return "Цвет";
                case ChannelProperty.MeasureType: return "Отображаемый тип";
                case ChannelProperty.InputModule: return "Модуль ввода";
                case ChannelProperty.InputParameter: return "Вход";
                case ChannelProperty.AlarmMaxValue: return "Макс. Авар.";
                case ChannelProperty.AlarmMinValue: return "Мин. Авар.";
                case ChannelProperty.AlarmMaxEnable: return "Макс. Авар.";
                case ChannelProperty.AlarmMinEnable: return "Мин. Авар.";
                case ChannelProperty.WarningMaxValue: return "Мах. Пред.";
                case ChannelProperty.WarningMinValue: return "Мин. Пред.";
                case ChannelProperty.WarningMaxEnable: return "Макс. Пред.";
                case ChannelProperty.WarningMinEnable: return "Мин. Пред.";
                case ChannelProperty.WriteToDb: return "Запись в Базу данных";
                // RelayAdded and RelayRemoved are not produced by the comparisons in
                // ChannelSettingsHelper.
                case ChannelProperty.RelayAdded: return "Реле добавлено";
                case ChannelProperty.RelayRemoved: return "Реле удалено";
                default: return property.ToString("G");
            }
        }
        #endregion

        #region Bollean Converter

        /// <summary>
        /// Возвращает логическое значение на русском языке
        /// </summary>
        /// <param name="value">Параметр для преобразования</param>
        /// <returns>Данные на русском языке</returns>
        public static string GetLocale(this bool value)
        {
            // false maps to "Выкл" and true to "Вкл". ChannelSettingsHelper uses this for every
            // boolean flag it records.
            if (value == false)
            {
                return "Выкл";
            }
            else
            {
                return "Вкл";
            }
        }

        #endregion

        #region ExportFileFormat

        /// <summary>
        /// Конвертора типов
        /// </summary>
        public static string GetLocale(this ExportFileFormat format)
        {
            // Unlike the other converters, the default branch returns the fixed caption "Все"
            // rather than the member name, so every value other than All and Csv, including
            // undefined values, shows that caption.
            switch (format)
            {
                // All yields the combined caption that names both formats.
                case ExportFileFormat.All:
                    return "Excel + Csv";
                case ExportFileFormat.Csv:
                    return "Csv";
                default:
                    return "Все";
            }
        }

        #endregion

        #region RegistratorProperty

        /// <summary>
        /// Конвертация типов
        /// </summary>
        public static string GetLocale(this RegistratorProperty format)
        {
            // Properties without a caption fall back to the enum member name, as in the other
            // property converters.
            switch (format)
            {
                case RegistratorProperty.Name:
                    return "Имя прибора";
                case RegistratorProperty.Time:
                    return "Дата/Время";
                case RegistratorProperty.ExportType:
                    return "Формат хранения данных";
                case RegistratorProperty.RequestPeriod:
                    return "Период опроса";
                default: return format.ToString("G");
            }
        }

        #endregion
    }
}
