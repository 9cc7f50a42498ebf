using Jalmenex.Base;
using System.IO;

namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Интерфейс импортируемых данных
    /// </summary>
    public interface IBaseImportData { }

    /// <summary>
    /// Интерфейс для реализации неспецифичного импортера файлов
    /// </summary>
    public interface IBaseImporter
    {
        /// <summary>
        /// Метод для считывания файла.
        /// </summary>
        /// <param name="path">Путь к файлу.</param>
        /// <returns>Возвращает <see cref="Result{TValue, TError}"/> произошедшей операции. В случае корректного выполнения операции <see cref="Result{TValue, TError}.ValueError"/> равно null. Информация об файла содержится в <see cref="IBaseImportData"/>. Информацию об ошибки см. в <see cref="Result{TValue, TError}.Error"/></returns>
        Result<IBaseImportData, DALError> Read(string path);
        /// <summary>
        /// Метод для считывания файла.
        /// </summary>
        /// <param name="stream">Поток с данными.</param>
        /// <returns>Возвращает <see cref="Result{TValue, TError}"/> произошедшей операции. В случае корректного выполнения операции <see cref="Result{TValue, TError}.ValueError"/> равно null. Информация об файла содержится в <see cref="IBaseImportData"/>. Информацию об ошибки см. в <see cref="Result{TValue, TError}.Error"/></returns>
        Result<IBaseImportData, DALError> Read(Stream stream);
    }
}
