using Registrator.DAL.Exporter;

namespace Registrator.DAL.Sync
{
    /// <summary>
    /// Интерфейс, описывающий конфигурацию синхранизации.
    /// </summary>
    public interface ISdDataSyncConf
    {
        /// <summary>
        /// Тип файла sync.
        /// </summary>
        FileType FileType { get; }
        /// <summary>
        /// Путь к файлу.
        /// </summary>
        string Path { get; }
        /// <summary>
        /// Конфигурация csv-файла.
        /// </summary>
        ICsvExportConf CsvExportConf { get; }
        /// <summary>
        /// Конфигурация excel-файла.
        /// </summary>
        IExcelExportConf ExcelExportConf { get; }
        /// <summary>
        /// Конфигурация zip-файла.
        /// </summary>
        IZipExportConf<IExportConf> ZipExportConf { get; }
        /// <summary>
        /// Глубина выгрузки в днях.
        /// </summary>
        int Days { get; }
    }
}
