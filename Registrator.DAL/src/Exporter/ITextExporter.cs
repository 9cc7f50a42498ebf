using System.IO;

namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Интерфейс для записи в файл
    /// </summary>
    /// <typeparam name="TData">Тип данных</typeparam>
    public interface ITextExporter<TData> : IBaseExporter<TData> where TData : IBaseExportData
    {

        /// <summary>
        /// Записать в файл
        /// </summary>
        /// <param name="sw">Поток записи</param>
        /// <param name="data">Данные</param>
        /// <param name="conf">Конфигурация записи</param>
        /// <returns></returns>
        DALResult Write(StreamWriter sw, TData data, IExportConf conf);
    }
}
