using System.IO;

namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Интерфейс для записи в бинарный файл
    /// </summary>
    public interface IBinaryExporter
    {
        /// <summary>
        /// Записать данные
        /// </summary>
        /// <param name="path"></param>
        /// <param name="bytes"></param>
        /// <returns></returns>
        DALResult Write(string path, byte[] bytes);
        /// <summary>
        /// Записать данные
        /// </summary>
        /// <param name="path"></param>
        /// <param name="stream"></param>
        /// <returns></returns>
        DALResult Write(string path, Stream stream);
        /// <summary>
        /// Записать данные
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="bytes"></param>
        /// <returns></returns>
        DALResult Write(Stream stream, byte[] bytes);
    }
}
