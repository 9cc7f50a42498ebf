using Registrator.DAL.Models;
using System.Collections.Generic;
using System.IO;

namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Packs data and events into an archive at zipPath. Each overload reports its outcome through
    /// a DALResult instead of the return value carrying the archive.
    /// </summary>
    public interface IZipExporter : IBaseZipExporter
    {
        /// <summary>
        /// Метод для упаковки csv-файлов в архив.
        /// </summary>
        /// <param name="dataExporter">Экспортер данных в csv-файл.</param>
        /// <param name="eventExporter">Экспортер событий в csv-файл.</param>
        /// <param name="data">Данные для экспорта.</param>
        /// <param name="events">Cобытия для экспорта.</param>
        /// <param name="password">Пароль для архива.</param>
        /// <param name="zipPath">Путь к архиву.</param>
        /// <returns>Возвращает <see cref="DALResult"/> произошедшей операции. В случае корректного выполнения операции <see cref="DALResult.Error"/> равно null. Информацию об ошибки см. в <see cref="DALError"/></returns>
        DALResult Export(IDataCsvExporter dataExporter, IEventCsvExporter eventExporter, IExportData data, IExportEvent events, string password, string zipPath);
        /// <summary>
        /// Same as the password overload, but the archive password and the per-file export settings
        /// arrive together in conf. Because the interface is invariant, conf must be typed exactly
        /// as IZipExportConf&lt;IExportConf&gt;.
        /// </summary>
        DALResult Export(IDataCsvExporter dataExporter, IEventCsvExporter eventExporter, IExportData data, IExportEvent events, IZipExportConf<IExportConf> conf, string zipPath);
        /// <summary>
        /// Writes already prepared files into an archive. Here fileName is optional, with a default
        /// of null.
        /// </summary>
        DALResult Export(Stream stream, IEnumerable<IFileData> fileData, string type, string password, string zipPath, string fileName = null);
        /// <summary>
        /// Archives already prepared name/content pairs. The caller decides the entry names through
        /// IFileData.Name.
        /// </summary>
        DALResult Export(IEnumerable<IFileData> fileData, string password, string zipPath);
    }
}
