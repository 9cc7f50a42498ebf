/*
 * Turns dictionaries, booleans and enum values from the core library into Russian display text
 * through a set of GetLocale extension methods, which C# picks by the type of the receiver. Only
 * the dictionary overload looks at the current thread's UI culture; every other method returns
 * fixed text whatever the culture is. Values an enum method does not list get one of two
 * fallbacks: either the enum's own "G" formatting, or a generic error message chosen by that
 * method. A few parameterless helpers return fixed texts for access-denied messages and dialog
 * buttons.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Registrator.Core;
using Registrator.Core.EventLog;
using Registrator.Core.Models;
using Registrator.Core.Models.Managment;
using Registrator.Core.Settings;
using Registrator.Core.Templates;
using Registrator.UI.ViewModels;

namespace Registrator.UI
{
    /// <summary>
    /// Содержит список методов для локализации.
    /// </summary>
    public static class LocalizeWorker
    {
        /// <summary>
        /// The value comes from the thread that reads it, so two threads with different UI cultures
        /// can get different names, for example "ru-RU" and "en-US".
        /// </summary>
        public static string CurrentLocale => Thread.CurrentThread.CurrentUICulture.Name;

        /// <summary>
        /// Метод, используемый для отображения локализованного текста на экране.
        /// </summary>
        /// <param name="dictionary">Словарь FileContent.</param>
        /// <returns>Локализованая строка.</returns>
        public static string GetLocale(this Dictionary<string, string> dictionary)
        {
            // Falls back in three steps: first an entry whose key equals the full culture name
            // under the dictionary's comparer, then the first entry in enumeration order, then a
            // fixed error text when the dictionary is empty. For example, { "en-US": "Pump" } read
            // under culture "ru-RU" has no matching key, so it returns "Pump". A key of "ru" does
            // not match "ru-RU" under the default comparer. A null dictionary throws on the
            // ContainsKey call.
            return dictionary.ContainsKey(CurrentLocale)
                ? dictionary[CurrentLocale]
                : dictionary.Count > 0
                    ? dictionary.First().Value
                    : "Ошибка!";
        }

        /// <summary>
        /// Uses short forms for the alarm and warning limits so they fit narrow fields; StaticValue
        /// is written out in full.
        /// </summary>
        public static string GetLocale(this RangeSource rangeSource)
        {
            switch (rangeSource)
            {
                case RangeSource.StaticValue:
                    return "Статичное значение";
                case RangeSource.AlarmMin:
                    return "Авар. мин.";
                case RangeSource.AlarmMax:
                    return "Авар. макс.";
                case RangeSource.WarningMin:
                    return "Пред. мин.";
                case RangeSource.WarningMax:
                    return "Пред. макс.";
            }

            // "G" formatting gives the member name for a defined member not listed above. For a
            // value that matches no member it gives the number, for example "7".
            return rangeSource.ToString("G");
        }

        /// <summary>
        /// Returns operator symbols rather than words, so the text reads the same in any culture.
        /// </summary>
        public static string GetLocale(this Compare compare)
        {
            switch (compare)
            {
                case Compare.More:
                    return ">";
                case Compare.Less:
                    return "<";
                case Compare.MoreOrEqual:
                    return ">=";
                case Compare.LessOrEqual:
                    return "<=";
                case Compare.Equal:
                    return "=";
            }

            return compare.ToString("G");
        }

        /// <summary>
        /// Any unlisted value gets the same text as UnknownError, so the screen cannot tell the two
        /// apart.
        /// </summary>
        public static string GetLocale(this ChannelError channelError)
        {
            switch (channelError)
            {
                case ChannelError.UnknownError:
                    return "Неизвестная ошибка канала";
                case ChannelError.ChannelNumberConflict:
                    return "Канал с данным номером уже зарегистрирован";
                case ChannelError.ChannelNameConflict:
                    return "Канал с данным именем уже зарегистрирован";
                case ChannelError.InternalError:
                    return "Внутренняя ошибка, попробуйте ещё раз";
                case ChannelError.NotEnoughData:
                    return "Недостаточно данных";
                case ChannelError.DeviceNotFound:
                    return "Устройство не найдено";
                case ChannelError.ParamNotFound:
                    return "Параметр не найден в шаблоне";
            }

            return "Неизвестная ошибка канала";
        }

        /// <summary>
        /// Any unlisted value gets the same text as UnknownError. InternalError shares its wording
        /// with the channel method.
        /// </summary>
        public static string GetLocale(this DeviceError deviceError)
        {
            switch (deviceError)
            {
                case DeviceError.UnknownError:
                    return "Неизвестная ошибка устройства";
                case DeviceError.InternalError:
                    return "Внутренняя ошибка, попробуйте ещё раз";
                case DeviceError.DeviceConflictAddress:
                    return "Устройство с данным адресом уже зарегистрировано на данном интерфейсе";
                case DeviceError.DeviceConflictName:
                    return "Устройство с данным именем уже зарегистрировано";
                case DeviceError.PortError:
                    return "";
                case DeviceError.DeviceIsUsed:
                    return "Текущее устройство используется для регистрации";
                case DeviceError.NotEnoughData:
                    return "Недостаточно данных";
            }

            return "Неизвестная ошибка устройства";
        }

        /// <summary>
        /// The parameter is named paramError, but the cases cover all of ManagmentParamCode.
        /// Unlisted codes get the same text as UnknownError.
        /// </summary>
        public static string GetLocale(this ManagmentParamCode paramError)
        {
            switch (paramError)
            {
                case ManagmentParamCode.UnknownError:
                    return "Неизвестная ошибка";
                case ManagmentParamCode.InternalError:
                    return "Внутренняя ошибка";
                case ManagmentParamCode.TemplateIsNotEditable:
                    return "Шаблон невозможно редактировать";
                case ManagmentParamCode.AlreadyExist:
                    return "Параметр с текущим адресом уже зарегистрирован";
                case ManagmentParamCode.ParameterConflictName:
                    return "Параметр с данным именем уже зарегистрирован";
                case ManagmentParamCode.ParameterIsUsed:
                    return "Параметр используется для регистрации";
                case ManagmentParamCode.NotFound:
                    return "Параметр не найден";
            }

            return "Неизвестная ошибка";
        }

        public static string GetLocale(this GroupError groupError)
        {
            switch (groupError)
            {
                // Undefined and InternalError both fall through to one generic message. That
                // message is also the fallback below.
                case GroupError.Undefined:
                case GroupError.InternalError:
                    return "Неизвестная ошибка";
                case GroupError.IsNotEditable:
                    return "Группа не может быть изменена";
                case GroupError.ConflictName:
                    return "Группа с данным именем уже зарегистрирована";

            }

            return "Неизвестная ошибка";
        }

        public static string GetLocale(this RelayManagmentError error)
        {
            switch (error)
            {
                // None gets its own explicit "no error" text. Unlisted values get a shorter
                // generic text that differs from every listed case.
                case RelayManagmentError.None:
                    return "Нет ошибки";
                case RelayManagmentError.InternalError:
                    return "Внутрення ошибка";
                case RelayManagmentError.ConflictNumber:
                    return "Выбранный адрес занят";
                case RelayManagmentError.MaxCount:
                    return "Превышено допустимое количество реле";
            }

            return "Ошибка";
        }

        public static string GetLocale(this ExportFileFormat exportFileFormat)
        {
            switch (exportFileFormat)
            {
                // All is shown as the pair of formats it stands for. Every other member is shown
                // by its name through "G" formatting.
                case ExportFileFormat.All:
                    return "Excel + Csv";
                case ExportFileFormat.Csv:
                    return "Csv";
                default:
                    return exportFileFormat.ToString("G");
            }
        }

        /// <summary>
        /// Получает локализованную строку из bool, где true - да, false - нет.
        /// </summary>
        /// <returns>Да/Нет</returns>
        public static string GetLocale(this bool boolean)
        {
            // The same as !boolean: true gives the affirmative word, false the negative one.
            return boolean == false ? "Нет" : "Да";
        }

        /// <summary>
        /// Локализованный текст при отсутствии доступа на изменение параметров.
        /// </summary>
        public static string GetLocaleByUser()
        {
            // Takes no user argument and returns the same message on every call.
            return "У вас нет доступа на изменение параметров";
        }

        /// <summary>
        /// Локализованный текст для кнопок Save и Cancel без контекста.
        /// </summary>
        public static KeyValuePair<string, string> GetQuestionTextButton()
        {
            // Key holds the affirmative button text and Value the negative one. Callers read them
            // by that position, so swapping the arguments swaps the buttons.
            return new KeyValuePair<string, string>("Да", "Нет");
        }

        /// <summary>
        /// Локализованный текст Ok без контекста.
        /// </summary>
        public static string GetOkText()
        {
            return "ОК";
        }

        public static string GetLocale(this ScreenType screenType)
        {
            switch (screenType)
            {
                // Unlisted screen types are shown by their enum name.
                case ScreenType.Cells:
                    return "Плитка";
                case ScreenType.Charts:
                    return "Графики";
                default:
                    return screenType.ToString("G");
            }
        }

        public static string GetLocale(this SerialSetup serialSetup)
        {
            switch (serialSetup)
            {
                // The enum members start with an underscore because C# identifiers cannot begin
                // with a digit. The returned text drops it, giving the usual data bits, parity and
                // stop bits notation; for example _8E1 becomes "8E1".
                case SerialSetup._8N1:
                    return "8N1";
                case SerialSetup._8N2:
                    return "8N2";
                case SerialSetup._8O1:
                    return "8O1";
                case SerialSetup._8O2:
                    return "8O2";
                case SerialSetup._8E1:
                    return "8E1";
                case SerialSetup._8E2:
                    return "8E2";
            }

            // Unlike RangeSource and FilterType, an unlisted value here gives an error text
            // instead of its name.
            return "Ошибка";
        }

        public static string GetLocale(this FilterType filter)
        {
            switch (filter)
            {
                // Unlisted filter types are shown by their enum name.
                case FilterType.Channel:
                    return "Канальные";
                case FilterType.User:
                    return "Пользователи";
                case FilterType.Event:
                    return "События";
                case FilterType.EventType:
                    return "Тип события";
                case FilterType.System:
                    return "Системные";
            }

            return filter.ToString("G");
        }

        public static string GetLocale(this EventCategory eventCategory)
        {
            switch (eventCategory)
            {
                case EventCategory.UserAction:
                    return "Пользовательские";
                case EventCategory.System:
                    return "Системные";
                case EventCategory.Channel:
                    return "Канал";
                default:
                    // For an enum, the parameterless ToString gives the same result as "G"
                    // formatting, so this fallback matches the other methods.
                    return eventCategory.ToString();
            }
        }

        public static string GetLocale(this EventType eventType)
        {
            switch (eventType)
            {
                case EventType.Info:
                    return "Информационные";
                case EventType.Warning:
                    return "Предупредительные";
                case EventType.Alarm:
                    return "Аварийные";
                default:
                    // Unlisted event types are shown by their enum name, just as for
                    // EventCategory.
                    return eventType.ToString();
            }
        }
    }
}
