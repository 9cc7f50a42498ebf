using Registrator.DAL.Importer;

namespace Registrator.DAL.Sync
{
    /// <summary>
    /// Информация о конфигурации импорта файлов.
    /// </summary>
    public interface IImportDataConf
    {
        /// <summary>
        /// Тип файла импорта.
        /// </summary>
        FileType FileType { get; }
        /// <summary>
        /// Пароль архива.
        /// </summary>
        string Password { get; }
        /// <summary>
        /// Тип импортируемых данных.
        /// </summary>
        ImportType Type { get; }
    }
}
