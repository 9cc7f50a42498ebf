using Jalmenex.Base;
using System.IO;

namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Импортер excel-файлов.
    /// </summary>
    public interface IExcelImporterEx : IDataExcelImporter, IImporter<IImportData>, IBaseImporter
    {
        /// <summary>
        /// Метод для считывания архива.
        /// </summary>
        /// <param name="path">Путь к файлу.</param>
        /// <returns>Возвращает <see cref="Result{TValue, TError}"/> произошедшей операции. В случае корректного выполнения операции <see cref="Result{TValue, TError}.ValueError"/> равно null. Информация об файла содержится в <see cref="IImportDataEx"/>. Информацию об ошибки см. в <see cref="Result{TValue, TError}.Error"/></returns>
        new Result<IImportDataEx, DALError> Read(string path);
        /// <summary>
        /// Метод для считывания архива.
        /// </summary>
        /// <param name="stream">Поток с данными.</param>
        /// <returns>Возвращает <see cref="Result{TValue, TError}"/> произошедшей операции. В случае корректного выполнения операции <see cref="Result{TValue, TError}.ValueError"/> равно null. Информация об файла содержится в <see cref="IImportDataEx"/>. Информацию об ошибки см. в <see cref="Result{TValue, TError}.Error"/></returns>
        new Result<IImportDataEx, DALError> Read(Stream stream);
        /// <summary>
        /// Метод для считывания архива.
        /// </summary>
        /// <param name="path">Путь к файлу.</param>
        /// <param name="importType">Тип импорта.</param>
        /// <returns>Возвращает <see cref="Result{TValue, TError}"/> произошедшей операции. В случае корректного выполнения операции <see cref="Result{TValue, TError}.ValueError"/> равно null. Информация об файла содержится в <see cref="IImportDataEx"/>. Информацию об ошибки см. в <see cref="Result{TValue, TError}.Error"/></returns>
        Result<IImportDataEx, DALError> Read(string path, ImportType importType);
        /// <summary>
        /// Метод для считывания архива.
        /// </summary>
        /// <param name="stream">Поток с данными.</param>
        /// <param name="importType">Тип импорта.</param>
        /// <returns>Возвращает <see cref="Result{TValue, TError}"/> произошедшей операции. В случае корректного выполнения операции <see cref="Result{TValue, TError}.ValueError"/> равно null. Информация об файла содержится в <see cref="IImportDataEx"/>. Информацию об ошибки см. в <see cref="Result{TValue, TError}.Error"/></returns>
        Result<IImportDataEx, DALError> Read(Stream stream, ImportType importType);
    }
}
