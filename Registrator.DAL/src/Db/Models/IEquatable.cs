namespace Registrator.DAL.Db.Models
{
    /// <summary>
    /// Интерфейс сравнения данных
    /// </summary>
    /// <typeparam name="T">Тип данных</typeparam>
    public interface IEquatable<T>
    {
        /// <summary>
        /// Сравнить с данными
        /// </summary>
        /// <param name="data">Данные для сравнения</param>
        /// <returns>Возвращает true, если данные равны</returns>
        bool IsEqual(T data);
    }
}
