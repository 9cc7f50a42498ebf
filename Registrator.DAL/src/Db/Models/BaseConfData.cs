using Newtonsoft.Json;
using Jalmenex.Base.Db;
using SQLite;

namespace Registrator.DAL.Db.Models
{
    /// <summary>
    /// Базовый класс для конфигурационных данных
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BaseConfData<T> : IBaseData<T>
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        [JsonProperty("id")]
        [PrimaryKey]
        public T Id { get; set; }

        /// <summary>
        /// Конструктор базового класса для конфигурационных данных
        /// </summary>
        public BaseConfData()
        {
        }

        /// <summary>
        /// Конструктор базового класса для конфигурационных данных
        /// </summary>
        /// <param name="id"></param>
        public BaseConfData(T id)
        {
            // Config rows have no AutoIncrement, so the caller must supply a unique key before
            // insert.
            Id = id;
        }
    }

    /// <summary>
    /// Базовый класс для конфигурационных данных, у которых ключом является целочисленный тип
    /// </summary>
    public class BaseIntConfData : BaseConfData<int>
    {
        /// <summary>
        /// Конструктор базового класса для конфигурационных данных
        /// </summary>
        public BaseIntConfData()
        {
        }

        /// <summary>
        /// Конструктор базового класса для конфигурационных данных
        /// </summary>
        /// <param name="id"></param>
        public BaseIntConfData(int id) : base(id)
        {
        }
    }

    /// <summary>
    /// Базовый класс для конфигурационных данных, где ключом является индекс, но сам ключ может иметь другой тип
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BaseIndexConfData<T> : IBaseData<T>
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        [JsonProperty("id")]
        [Indexed]
        public T Id { get; set; }

        /// <summary>
        /// Конструктор базового класса для конфигурационных данных
        /// </summary>
        public BaseIndexConfData()
        {
        }

        /// <summary>
        /// Конструктор базового класса для конфигурационных данных
        /// </summary>
        /// <param name="id"></param>
        public BaseIndexConfData(T id)
        {
            // No uniqueness check is done; duplicates are allowed by the table mapping.
            Id = id;
        }
    }
}
