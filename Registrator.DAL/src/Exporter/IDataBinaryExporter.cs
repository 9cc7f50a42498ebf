using Jalmenex.Base;
using System.IO;

namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Интерфейс для записи данных в бинарный файл
    /// </summary>
    public interface IDataBinaryExporter : IBaseExporter<IExportData>
    {
        /// <summary>
        /// Записать данные в файл
        /// </summary>
        /// <param name="path">Путь к файлу</param>
        /// <param name="data">Данные канала записи</param>
        /// <param name="conf"></param>
        /// <returns></returns>
        DALResult Write(string path, ISheetChannel data, IExportConf conf = null);

        /// <summary>
        /// Записать данные в файл
        /// </summary>
        /// <param name="stream">Поток</param>
        /// <param name="data">Данные канала записи</param>
        /// <param name="conf"></param>
        /// <returns></returns>
        DALResult Write(Stream stream, ISheetChannel data, IExportConf conf = null);
    }
}
