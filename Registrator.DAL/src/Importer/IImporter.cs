using Jalmenex.Base;
using System;
using System.IO;

namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Интерфейс для реализации специфичного импортера файлов
    /// </summary>
    public interface IImporter<TData> : IBaseImporter where TData : IBaseImportData
    {
        /// <summary>
        /// Метод для считывания файла.
        /// </summary>
        /// <param name="path">Путь к файлу.</param>
        /// <returns>Возвращает <see cref="Result{TValue, TError}"/> произошедшей операции. В случае корректного выполнения операции <see cref="Result{TValue, TError}.ValueError"/> равно null. Информация об файла содержится в TData. Информацию об ошибки см. в <see cref="Result{TValue, TError}.Error"/></returns>
        new Result<TData, DALError> Read(string path);
        /// <summary>
        /// Метод для считывания файла.
        /// </summary>
        /// <param name="stream">Поток с данными.</param>
        /// <returns>Возвращает <see cref="Result{TValue, TError}"/> произошедшей операции. В случае корректного выполнения операции <see cref="Result{TValue, TError}.ValueError"/> равно null. Информация об файла содержится в TData. Информацию об ошибки см. в <see cref="Result{TValue, TError}.Error"/></returns>
        new Result<TData, DALError> Read(Stream stream);
        /// <summary>
        /// This is the only way to attach progress here, because the Read overloads take no
        /// progress argument. It must be called before Read to observe that read.
        /// </summary>
        void SetProgress(IProgress<int> progress);
    }
}
