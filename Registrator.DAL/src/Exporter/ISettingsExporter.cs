using Registrator.DAL.Sync;

namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Интерфейс для записи конфигурации в файл
    /// </summary>
    public interface ISettingsExporter
    {
        /// <summary>
        /// Записать данные конфигурации в файл
        /// </summary>
        /// <param name="data">Данные для конфигурации</param>
        /// <param name="path">Путь к файлу</param>
        /// <param name="password">Пароль на файл</param>
        /// <returns></returns>
        DALResult Write(ISettingsData data, string path, string password);
    }
}
