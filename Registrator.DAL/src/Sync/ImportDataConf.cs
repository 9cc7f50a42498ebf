using Registrator.DAL.Importer;

namespace Registrator.DAL.Sync
{
    /// <summary>
    /// Settings for importing data: which file kinds to take, an optional password and the
    /// conversion types.
    /// </summary>
    public class ImportDataConf : IImportDataConf
    {

        /// <summary>
        /// Пароль (может быть null)
        /// </summary>
        public string Password { get; }

        /// <summary>
        /// Типы конвертации
        /// </summary>
        public ImportType Type { get; }

        /// <summary>
        /// Какие файлы синхронизировать
        /// </summary>
        public FileType FileType { get; }


        /// <summary>
        /// Конструктор (default)
        /// </summary>
        /// <param name="fileType">Какие файлы синхронизировать</param>
        /// <param name="password">Пароль (может быть null)</param>
        /// <param name="type">Типы конвертации</param>
        public ImportDataConf(FileType fileType,
            string password = null,
            ImportType type = ImportType.all)
        {
            // The password may be null, which means no password is used.
            Password = password;
            FileType = fileType;
            // Defaults to ImportType.all.
            Type = type;
        }
    }
}
