namespace Registrator.DAL.Exporter
{
    using System.IO;

    /// <summary>
    /// Интерфейс для записи данных в файл csv
    /// </summary>
    public interface IDataCsvExporter : ITextExporter<IExportData>
    {
        /// <summary>
        /// Записать данные в файл, с дополнительными параметрами
        /// </summary>
        /// <param name="path">Путь к файлу</param>
        /// <param name="data">Данные</param>
        /// <param name="conf">Конфигурация csv</param>
        /// <returns></returns>
        DALResult WriteEx(string path, IExportData data, ICsvExportConf conf);

        /// <summary>
        /// Записать данные в файл, с дополнительными параметрами
        /// </summary>
        /// <param name="sw">Поток записи</param>
        /// <param name="data">Данные</param>
        /// <param name="conf">Конфигурация csv</param>
        /// <returns></returns>
        DALResult WriteEx(StreamWriter sw, IExportData data, ICsvExportConf conf);
    }
}
