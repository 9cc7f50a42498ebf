/*
 * Holds the settings for syncing one source: its path, the file types, the per-format export
 * settings and a day count. Both public constructors fill a missing Excel setting from the
 * password and always build a zip setting from the CSV setting and the password, then delegate to
 * the private constructor. They differ only in where the password sits in the parameter list,
 * which lets callers pass it second.
 */
using Registrator.DAL.Exporter;

namespace Registrator.DAL.Sync
{

    /// <summary>
    /// Конфигурация синхронизация
    /// </summary>
    public class SdDataSyncConf : ISdDataSyncConf
    {
        /// <summary>
        /// Список файлов
        /// </summary>
        public FileType FileType { get; }

        /// <summary>
        /// Путь
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// May be null; no constructor substitutes a default for it, unlike ExcelExportConf.
        /// </summary>
        public ICsvExportConf CsvExportConf { get; }

        public IExcelExportConf ExcelExportConf { get; }
        public IZipExportConf<IExportConf> ZipExportConf { get; }

        /// <summary>
        /// Defaults to 7 in every constructor.
        /// </summary>
        public int Days { get; }

        /// <summary>
        /// Конструктор (default)
        /// </summary>
        /// <param name="path">Путь</param>
        /// <param name="fileType">Список файлов</param>
        public SdDataSyncConf(
            string path,
            FileType fileType = FileType.excel_zip,
            ICsvExportConf csvExportConf = null,
            IExcelExportConf excelExportConf = null,
            string password = null,
            int days = 7) : this(
                path,
                fileType,
                csvExportConf,
                excelExportConf ?? new ExcelExportConf(password),
                new ZipExportConf<IExportConf>(csvExportConf, password),
                days)
        {
        }

        /// <summary>
        /// Конструктор (default)
        /// </summary>
        /// <param name="path">Путь</param>
        /// <param name="fileType">Список файлов</param>
        public SdDataSyncConf(
            string path,
            string password,
            FileType fileType = FileType.excel_zip,
            ICsvExportConf csvExportConf = null,
            IExcelExportConf excelExportConf = null,
            int days = 7) : this(
                path,
                fileType,
                csvExportConf,
                excelExportConf ?? new ExcelExportConf(password),
                new ZipExportConf<IExportConf>(csvExportConf, password),
                days)
        {
        }

        /// <summary>
        /// Common target of both public constructors; values are stored as given, so a null CSV
        /// setting stays null.
        /// </summary>
        private SdDataSyncConf(
            string path,
            FileType fileType = FileType.excel_zip,
            ICsvExportConf csvExportConf = null,
            IExcelExportConf excelExportConf = null,
            IZipExportConf<IExportConf> zipExportConf = null,
            int days = 7)
        {
            FileType = fileType;
            Path = path;
            CsvExportConf = csvExportConf;
            ExcelExportConf = excelExportConf;
            Days = days;
            if (zipExportConf == null)
            {
                new ZipExportConf<IExportConf>(csvExportConf, null);
                return;
            }
            ZipExportConf = zipExportConf;

        }
    }
}
