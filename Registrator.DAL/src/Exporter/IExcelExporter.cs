using System.IO;

namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Интерфейс для записи в excel файл
    /// </summary>
    public interface IExcelExporter<TData> : IBaseExporter<TData> where TData : IBaseExportData
    {
        /// <summary>
        /// Записать данные в файл, с дополнительными параметрами
        /// </summary>
        /// <param name="path">Путь к файлу</param>
        /// <param name="data">Данные</param>
        /// <param name="conf">Конфигурация excel</param>
        /// <returns></returns>
        DALResult WriteEx(string path, TData data, IExcelExportConf conf);

        /// <summary>
        /// Записать данные в файл, с дополнительными параметрами
        /// </summary>
        /// <param name="stream">Поток записи</param>
        /// <param name="data">Данные</param>
        /// <param name="conf">Конфигурация excel</param>
        /// <returns></returns>
        DALResult WriteEx(Stream stream, TData data, IExcelExportConf conf);
    }
}
