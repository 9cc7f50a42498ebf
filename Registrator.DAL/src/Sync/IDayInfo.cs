using System;

namespace Registrator.DAL.Sync
{
    /// <summary>
    /// Интерфейс, описывающий информацию о файле данных.
    /// </summary>
    public interface IDayInfo
    {
        /// <summary>
        /// Дата
        /// </summary>
        DateTime Date { get; }
        /// <summary>
        /// Путь к файлу.
        /// </summary>
        string Path { get; }
        /// <summary>
        /// Тип файла.
        /// </summary>
        FileType FileType { get; }
        /// <summary>
        /// <see langword="true"/> является ли файл excel файлом, иначе <see langword="false"/>.
        /// </summary>
        bool IsExcel { get; }
        /// <summary>
        ///  <see langword="true"/> является ли файл zip файлом и включает ли данные csv, иначе <see langword="false"/>.
        /// </summary>
        bool IsZipCsv { get; }
        /// <summary>
        /// <see langword="true"/> является ли файл csv файлом, иначе <see langword="false"/>.
        /// </summary>
        bool IsCsv { get; }
    }
}
