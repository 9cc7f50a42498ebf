using Jalmenex.Base;
using System.IO;

namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Интерфейс для реализации специфичного импортера файлов
    /// </summary>
    public interface ITextImporter<TData> : IImporter<TData> where TData : IBaseImportData
    {
        /// <summary>
        /// Метод для считывания файла.
        /// </summary>
        /// <param name="stream">Читатель файла.</param>
        /// <returns>Возвращает <see cref="Result{TValue, TError}"/> произошедшей операции. В случае корректного выполнения операции <see cref="Result{TValue, TError}.ValueError"/> равно null. Информация об файла содержится в TData. Информацию об ошибки см. в <see cref="Result{TValue, TError}.Error"/></returns>
        Result<TData, DALError> Read(StreamReader stream);
    }
}
