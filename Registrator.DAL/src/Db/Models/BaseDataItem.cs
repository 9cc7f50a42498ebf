using SQLite;

namespace Registrator.DAL.Db.Models
{
    /// <summary>
    /// Базовый класс для элементов данных
    /// </summary>
    public class BaseDataItem<TId, TValue> : BaseData<TId>, IDataItem<TId, TValue>
    {
        /// <summary>
        /// Дата и время эл-та данных
        /// </summary>
        [Indexed]
        public long DateTime { get; set; }
        /// <summary>
        /// Значение
        /// </summary>
        public TValue Value { get; set; }
        /// <summary>
        /// Флаги ошибки
        /// </summary>
        public short ErrorCode { get; set; }

        /// <summary>
        /// DateTime 0 marks an item with no timestamp set.
        /// </summary>
        public BaseDataItem() : base()
        {
            DateTime = 0;
        }
        public BaseDataItem(TId id) : base(id)
        {
            DateTime = 0;
        }
        /// <summary>
        /// ErrorCode 0 is the default when no error flags are given.
        /// </summary>
        public BaseDataItem(long dateTime, TValue value, short errorCode = 0) : base()
        {
            DateTime = dateTime;
            Value = value;
            ErrorCode = errorCode;
        }
        public BaseDataItem(TId id, long dateTime, TValue value, short errorCode = 0) : base(id)
        {
            DateTime = dateTime;
            Value = value;
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Установка данных
        /// </summary>
        /// <param name="data"></param>
        public void Set(IDataItem<TId, TValue> data)
        {
            // Id is not copied, so the target keeps its own key.
            DateTime = data.DateTime;
            Value = data.Value;
            ErrorCode = data.ErrorCode;
        }
    }
}
