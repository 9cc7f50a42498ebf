using Newtonsoft.Json;

namespace Registrator.Core.Settings
{
    /// <summary> Все возможные настройки </summary>
    public class RegistratorSettings
    {
        /// <summary> Имя устройства </summary>
        public string Name { get; set; }
        /// <summary> Период обращения к подключенным устройствам </summary>
        public int RequestTime { get; set; }
        /// <summary> Формат файла в который будет осуществляться экспорт значений </summary>
        public ExportFileFormat ExportFileFormat { get; set; }
        /// <summary> Включён ли режим экспортирования в многоканальном режиме </summary>
        public bool ExportChannelGroupsEnabled { get; set; }
        /// <summary> Включена ли функция записи измерений </summary>
        public bool Archiving { get; set; } = true;

        /// <summary>
        /// A new instance on every call, so callers can change it freely.
        /// </summary>
        public static RegistratorSettings LoadDefault()
        {
            return new RegistratorSettings()
            {
                Name = "РГ10",
                ExportFileFormat = ExportFileFormat.All,
                RequestTime = 10,
                ExportChannelGroupsEnabled = false,
                Archiving = true
            };
        }
    }
}
