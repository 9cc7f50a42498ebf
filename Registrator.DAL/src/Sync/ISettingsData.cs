using Registrator.DAL.Db.Models;
using System.Collections.Generic;

namespace Registrator.DAL.Sync
{
    /// <summary>
    /// Данные для сохранения.
    /// </summary>
    public interface ISettingsData
    {
        /// <summary>
        /// Конфигурация прибора.
        /// </summary>
        IConfData ConfData { get; }
        /// <summary>
        /// Пользовательская конфигурация для экспорта.
        /// </summary>
        IEnumerable<IUserTemplateData> UserTemplateData { get; }
    }
}
