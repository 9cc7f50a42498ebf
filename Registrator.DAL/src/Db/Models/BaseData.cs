using Newtonsoft.Json;
using Jalmenex.Base.Db;
using SQLite;

namespace Registrator.DAL.Db.Models
{
    /// <summary>
    /// Базовый класс для данных
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BaseData<T> : IBaseData<T>
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        [JsonProperty("id")]
        [PrimaryKey, AutoIncrement]
        public T Id { get; set; }

        /// <summary>
        /// Конструктор базового класса для данных
        /// </summary>
        public BaseData()
        {
        }

        /// <summary>
        /// Конструктор базового класса для данных
        /// </summary>
        /// <param name="id"></param>
        public BaseData(T id)
        {
            // Sets the key explicitly; with AutoIncrement a nonzero value is inserted as given
            // rather than generated.
            Id = id;
        }
    }
}
