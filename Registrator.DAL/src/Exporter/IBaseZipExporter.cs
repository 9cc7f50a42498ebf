using System.Collections.Generic;
using System.IO;

namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Интерфейс для записи в zip архив
    /// </summary>
    public interface IBaseZipExporter
    {
        /// <summary>
        /// Имя файла
        /// </summary>
        string FileName { get; }
        /// <summary>
        /// Экспортировать данные в zip файл
        /// </summary>
        /// <param name="fileName">Файл в архиве</param>
        /// <param name="password">Пароль архива</param>
        /// <param name="zipPath">Файл для записи</param>
        /// <returns></returns>
        DALResult Export(string fileName, string password, string zipPath);

        /// <summary>
        /// Экспортировать данные в zip файл
        /// </summary>
        /// <param name="fileNames">Файлы в архиве</param>
        /// <param name="password">Пароль архива</param>
        /// <param name="zipPath">Файл для записи</param>
        /// <returns></returns>
        DALResult Export(IEnumerable<string> fileNames, string password, string zipPath);

        /// <summary>
        /// Экспортировать данные в zip файл
        /// </summary>
        /// <param name="stream">Поток</param>
        /// <param name="type">Тип потока, расширение файла</param>
        /// <param name="password">Пароль архива</param>
        /// <param name="zipPath">Файл для записи</param>
        /// <param name="fileName">Имя файла в архиве</param>
        /// <returns></returns>
        DALResult Export(Stream stream, string type, string password, string zipPath, string fileName = null);

        /// <summary>
        /// Экспортировать данные в zip файл
        /// </summary>
        /// <param name="stream">Поток</param>
        /// <param name="type">Тип потока, расширение файла</param>
        /// <param name="password">Пароль архива</param>
        /// <param name="outStream">Выходной поток куда сохраняется архив</param>
        /// <param name="zipName">Имя файла в архиве</param>
        /// <returns></returns>
        DALResult Export(Stream stream, string type, string password, Stream outStream, string zipName);

        /// <summary>
        /// Экспортировать данные в zip файл
        /// </summary>
        /// <param name="exporter">Выбранный экспортер</param>
        /// <param name="data">Данные для записи в архив</param>
        /// <param name="password">Пароль архива</param>
        /// <param name="zipPath">Файл для записи</param>
        /// <param name="isMemory">Идентификация записи в файл без сохранения данных в памяти (если false, то данные сохраняются в память)</param>
        DALResult Export<TData>(ITextExporter<TData> exporter, TData data, string password, string zipPath, bool isMemory = true) where TData : IBaseExportData;

        /// <summary>
        /// Экспортировать данные в zip файл
        /// </summary>
        /// <param name="exporter">Выбранный экспортер</param>
        /// <param name="data">Данные для записи в архив</param>
        /// <param name="conf">Конфигурация архива</param>
        /// <param name="zipPath">Файл для записи</param>
        /// <param name="isMemory">Идентификация записи в файл без сохранения данных в памяти (если false, то данные сохраняются в память)</param>
        DALResult Export<TData>(ITextExporter<TData> exporter, TData data, IZipExportConf<IExportConf> conf, string zipPath, bool isMemory = true) where TData : IBaseExportData;

        /// <summary>
        /// Экспортировать данные в zip файл
        /// </summary>
        /// <param name="exporters">Выбранные экспортеры</param>
        /// <param name="data">Данные для записи в архив</param>
        /// <param name="password">Пароль архива</param>
        /// <param name="zipPath">Файл для записи</param>
        /// <param name="isMemory">Идентификация записи в файл без сохранения данных в памяти (если false, то данные сохраняются в память)</param>
        DALResult Export<TData>(IEnumerable<ITextExporter<TData>> exporters, TData data, string password, string zipPath, bool isMemory = true) where TData : IBaseExportData;

        /// <summary>
        /// Экспортировать данные в zip файл
        /// </summary>
        /// <param name="exporters">Выбранные экспортеры</param>
        /// <param name="data">Данные для записи в архив</param>
        /// <param name="conf">Конфигурация архива</param>
        /// <param name="zipPath">Файл для записи</param>
        /// <param name="isMemory">Идентификация записи в файл без сохранения данных в памяти (если false, то данные сохраняются в память)</param>
        DALResult Export<TData>(IEnumerable<ITextExporter<TData>> exporters, TData data, IZipExportConf<IExportConf> conf, string zipPath, bool isMemory = true) where TData : IBaseExportData;
    }
}
