using Jalmenex.Base;
using Registrator.DAL.Models;
using System;
using System.Collections.Generic;
using System.IO;

namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Reads password-protected archives. Every overload returns a Result instead of throwing for a
    /// bad archive or password.
    /// </summary>
    public interface IZipImporter
    {
        /// <summary>
        /// Метод для считывания архива.
        /// </summary>
        /// <param name="importer">Импортер</param>
        /// <param name="path">Путь к файлу.</param>
        /// <param name="password">Пароль.</param>
        /// <returns>Возвращает <see cref="Result{TValue, TError}"/> произошедшей операции. В случае корректного выполнения операции <see cref="Result{TValue, TError}.ValueError"/> равно null. Информация об файла содержится в <see cref="IBaseImporter"/> и <paramref name="path"/>. Информацию об ошибки см. в <see cref="Result{TValue, TError}.Error"/></returns>
        Result<TData, DALError> Read<TData>(ITextImporter<TData> importer, string path, string password) where TData : IBaseRegistratorImportData;
        /// <summary>
        /// Метод для считывания архива.
        /// </summary>
        /// <param name="importer">Импортер</param>
        /// <param name="stream">Поток с данными.</param>
        /// <param name="password">Пароль.</param>
        /// <returns>Возвращает <see cref="Result{TValue, TError}"/> произошедшей операции. В случае корректного выполнения операции <see cref="Result{TValue, TError}.ValueError"/> равно null. Информация об файла содержится в <see cref="IBaseImporter"/> и <paramref name="stream"/>. Информацию об ошибки см. в <see cref="Result{TValue, TError}.Error"/></returns>
        Result<TData, DALError> Read<TData>(ITextImporter<TData> importer, Stream stream, string password) where TData : IBaseRegistratorImportData;
        
        /// <summary>
        /// Метод для считывания архива.
        /// </summary>
        /// <param name="path">Путь к файлу.</param>
        /// <param name="password">Пароль.</param>
        /// <returns>Возвращает <see cref="Result{TValue, TError}"/> произошедшей операции. В случае корректного выполнения операции <see cref="Result{TValue, TError}.ValueError"/> равно null. Информация об файла содержится в <see cref="IImportDataEx"/>. Информацию об ошибки см. в <see cref="Result{TValue, TError}.Error"/></returns>
        Result<IImportDataEx, DALError> Read(string path, string password);
        /// <summary>
        /// Метод для считывания архива.
        /// </summary>
        /// <param name="stream">Поток с данными.</param>
        /// <param name="password">Пароль.</param>
        /// <returns>Возвращает <see cref="Result{TValue, TError}"/> произошедшей операции. В случае корректного выполнения операции <see cref="Result{TValue, TError}.ValueError"/> равно null. Информация об файла содержится в <see cref="IImportDataEx"/>. Информацию об ошибки см. в <see cref="Result{TValue, TError}.Error"/></returns>
        Result<IImportDataEx, DALError> Read(Stream stream, string password);
        /// <summary>
        /// Метод для считывания архива.
        /// </summary>
        /// <param name="path">Путь к файлу.</param>
        /// <param name="password">Пароль.</param>
        /// <param name="importType">Тип импорта.</param>
        /// <returns>Возвращает <see cref="Result{TValue, TError}"/> произошедшей операции. В случае корректного выполнения операции <see cref="Result{TValue, TError}.ValueError"/> равно null. Информация об файла содержится в <see cref="IImportDataEx"/>. Информацию об ошибки см. в <see cref="Result{TValue, TError}.Error"/></returns>
        Result<IImportDataEx, DALError> Read(string path, string password, ImportType importType);
        /// <summary>
        /// Метод для считывания архива.
        /// </summary>
        /// <param name="stream">Поток с данными.</param>
        /// <param name="password">Пароль.</param>
        /// <param name="importType">Тип импорта.</param>
        /// <returns>Возвращает <see cref="Result{TValue, TError}"/> произошедшей операции. В случае корректного выполнения операции <see cref="Result{TValue, TError}.ValueError"/> равно null. Информация об файла содержится в <see cref="IImportDataEx"/>. Информацию об ошибки см. в <see cref="Result{TValue, TError}.Error"/></returns>
        Result<IImportDataEx, DALError> Read(Stream stream, string password, ImportType importType);
        /// <summary>
        /// Reads only the given channel from the archive at path.
        /// </summary>
        Result<IImportDataEx, DALError> Read(string path, string password, int channelNumber);
        /// <summary>
        /// Same as the path version, but reads from a stream the caller owns.
        /// </summary>
        Result<IImportDataEx, DALError> Read(Stream stream, string password, int channelNumber);
        /// <summary>
        /// Reads only the listed channels. The array type lets the caller pass any number of
        /// channel numbers.
        /// </summary>
        Result<IImportDataEx, DALError> Read(string path, string password, int[] channelNumbers);
        /// <summary>
        /// Same as the path version, but reads from a stream.
        /// </summary>
        Result<IImportDataEx, DALError> Read(Stream stream, string password, int[] channelNumbers);
        /// <summary>
        /// Метод для считывания файлов из архива.
        /// </summary>
        /// <param name="path">Путь к архиву.</param>
        /// <param name="password">Пароль к архиву.</param>
        Result<IEnumerable<IFileData>, DALError> ReadFileData(string path, string password);
        /// <summary>
        /// Метод для считывания файлов из потока архива.
        /// </summary>
        /// <param name="stream">Поток архива.</param>
        /// <param name="password">Пароль к архиву.</param>
        Result<IEnumerable<IFileData>, DALError> ReadFileData(Stream stream, string password);
        /// <summary>
        /// Метод для считывания файла из архива.
        /// </summary>
        /// <param name="path">Путь к архиву.</param>
        /// <param name="password">Пароль к архиву.</param>
        /// <returns>Возвращает <see cref="Result{TValue, TError}"/> произошедшей операции. В случае корректного выполнения операции <see cref="Result{TValue, TError}.ValueError"/> равно null. Информация об файла содержится в <see cref="byte"/>[]. Информацию об ошибки см. в <see cref="Result{TValue, TError}.Error"/></returns>
        Result<byte[], DALError> ReadBytes(string path, string password);
        /// <summary>
        /// Метод для считывания файла из потока архива.
        /// </summary>
        /// <param name="stream">Поток архива.</param>
        /// <param name="password">Пароль к архиву.</param>
        /// <returns>Возвращает <see cref="Result{TValue, TError}"/> произошедшей операции. В случае корректного выполнения операции <see cref="Result{TValue, TError}.ValueError"/> равно null. Информация об файла содержится в <see cref="byte"/>[]. Информацию об ошибки см. в <see cref="Result{TValue, TError}.Error"/></returns>
        Result<byte[], DALError> ReadBytes(Stream stream, string password);
        /// <summary>
        /// Метод для регистрации eventHandler отвечающий за обработку и обновлениие данных.
        /// </summary>
        void SetProgress(IProgress<int> progress);
    }
}
