using System.IO;
using Jalmenex.Base;

namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Интерфейс данных экспорта
    /// </summary>
    public interface IBaseExportData
    {
        /// <summary>
        /// Идентификция валидности
        /// </summary>
        bool IsValid { get; }
    }

    /// <summary>
    /// Интерфейс для записи в файл
    /// </summary>
    public interface IBaseExporter<TData> where TData : IBaseExportData
    {
        /// <summary>
        /// Имя файла
        /// </summary>
        string FileName { get; set; }
        /// <summary>
        /// Тип записи
        /// </summary>
        string Type { get; }
        /// <summary>
        /// Идентификация открыт/закрыт файл для записи
        /// </summary>
        /// <returns></returns>
        bool IsClosed();
        /// <summary>
        /// Открыть файл для записи
        /// </summary>
        /// <param name="path">Путь к файлу</param>
        /// <returns></returns>
        Result<bool, DALError> Open(string path = null);
        /// <summary>
        /// Закрыть файл для записи
        /// </summary>
        /// <returns></returns>
        Result<bool, DALError> Close();

        /// <summary>
        /// Экспортировать данные в файл
        /// </summary>
        /// <param name="data">Данные</param>
        /// <param name="conf">Конфигурация записи csv</param>
        /// <returns></returns>
        DALResult Export(TData data, IExportConf conf = null);

        /// <summary>
        /// Записать данные в файл
        /// </summary>
        /// <param name="path">Путь к файлу</param>
        /// <param name="data">Данные</param>
        /// <param name="conf">Конфигурация записи csv</param>
        /// <returns></returns>
        DALResult Write(string path, TData data, IExportConf conf = null);
        /// <summary>
        /// Записать данные в файл
        /// </summary>
        /// <param name="stream">Поток</param>
        /// <param name="data">Данные</param>
        /// <param name="conf">Конфигурация записи csv</param>
        /// <returns></returns>
        DALResult Write(Stream stream, TData data, IExportConf conf = null);
    }
}
