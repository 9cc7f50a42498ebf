using Jalmenex.Base;

namespace Registrator.DAL.Importer
{
    /// <summary>
    /// Интерфейс для реализации неспецифичного импортера бинарных файлов
    /// </summary>
    public interface IBinaryImporter
    {
        /// <summary>
        /// Метод для считывания bin-файла.
        /// </summary>
        /// <param name="path">Путь к файлу.</param>
        /// <returns>Возвращает <see cref="Result{TValue, TError}"/> произошедшей операции. В случае корректного выполнения операции <see cref="Result{TValue, TError}.ValueError"/> равно null. Информация о файле содержится в <see cref="byte"/>[]. Информацию об ошибки см. в <see cref="Result{TValue, TError}.Error"/></returns>
        Result<byte[], DALError> Read(string path);
    }
}
