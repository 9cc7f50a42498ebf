using Jalmenex.Base.Db;

namespace Registrator.DAL.Db.Models
{
    /// <summary>
    /// Интерфейс данных триггерных событий
    /// </summary>
    public interface ITriggerData : IBaseData<int>, IEquatable<ITriggerData>, IBaseDbData<ITriggerData, int>
    {
        /// <summary>
        /// Ключ триггерного события
        /// </summary>
        string Key { get; }
        /// <summary>
        /// Значение триггерного события
        /// </summary>
        int Value { get; }
    }
}
