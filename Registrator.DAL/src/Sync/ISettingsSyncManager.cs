using Jalmenex.Base;
using System.Collections.Generic;

namespace Registrator.DAL.Sync
{
    /// <summary>
    /// Интерфейс для синхронизации настроек.
    /// </summary>
    public interface ISettingsSyncManager
    {
        /// <summary>
        /// Метод для получения списка доступных файлов конфигурации.
        /// </summary>
        /// <param name="path">Путь к папке с настройками.</param>
        Result<string[], DALError> GetConfigFiles(string path);
        /// <summary>
        /// Метод для чтения файла настроек.
        /// </summary>
        /// <param name="path">Путь к файлу настроек.</param>
        /// <param name="password">Пароль.</param>
        Result<ISettingsData, DALError> Read(string path, string password);
        /// <summary>
        /// Метод для проверки существования файла конфигурации.
        /// </summary>
        /// <param name="path">Путь к файлу настроек.</param>
        Result<bool> IsExist(string path);
        /// <summary>
        /// Метод для записи настроек.
        /// </summary>
        /// <param name="data">Записываемые данные.</param>
        /// <param name="path">Путь к файлу настроек.</param>
        /// <param name="password">Пароль.</param>
        DALResult Write(ISettingsData data, string path, string password);
        /// <summary>
        /// Метод для записи пользовательской конфигурации шаблонов.
        /// </summary>
        /// <param name="userTemplateData">Записываемые данные.</param>
        /// <param name="path">Путь к файлу настроек.</param>
        /// <param name="password">Пароль.</param>
        DALResult Write(IEnumerable<IUserTemplateData> userTemplateData, string path, string password);
    }
}
