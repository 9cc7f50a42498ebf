using System;
using System.Collections.Generic;
using System.Linq;
using Jalmenex.Base;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Db.Manager
{
    /// <summary>
    /// Базовый класс Менеджера базы данных с методами предназначенными для работы с IBaseDataItem, где TDataDb это модель таблицы базы данных, T модель IBaseDataItem.
    /// </summary>
    public abstract class BaseDataDbManager<TDataDb, T> : BaseDbManager<TDataDb, T, long>, IBaseDataDbManager<T>
        where TDataDb : class, IBaseDbData<T, long>, new()
        where T : IBaseDataItem<long>
    {
        #region Ctor

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="path">Путь к папке с базами данных.</param>
        /// <param name="isCopyData">Копировать ли данные при смене базы данных?</param>
        /// <param name="isOpened">Открывать ли базу данных при конструировании?</param>
        /// <param name="writeDataTimeConf">Конфигурация времени для записи.</param>
        /// <param name="readDataTimeConf">Конфигурация времени для считывания.</param>
        public BaseDataDbManager(string path, bool isCopyData = false, bool isOpened = false, IDataTimeConf writeDataTimeConf = null,
            IDataTimeConf readDataTimeConf = null)
            : base(path, isCopyData, isOpened)
        {
            // A null write configuration falls back to a day-based window built from
            // DataTimeConf.DAYS minus one, so every manager starts with a bounded retention
            // window.
            this.writeDataTimeConf = writeDataTimeConf ?? DataTimeConf.CreateByDay((uint) (DataTimeConf.DAYS - 1));
            // The read window gets the same default on its own, so passing only a write
            // configuration still leaves reads limited by day count.
            this.readDataTimeConf = readDataTimeConf ?? DataTimeConf.CreateByDay((uint) (DataTimeConf.DAYS - 1));
        }
        #endregion
        #region Implementations (BaseDbManager<TDataDb, T, long>)

        /// <summary>
        /// Записывает данные в базу данных.
        /// <para>Количество записываемых элементов не может превышать максимального значения.</para>
        /// <para>Если количество записываемых данных превышают лимит, то перед записью будут автоматически удалены старые данные в количестве удовлетворяющих лимит.</para>
        /// </summary>
        /// <param name="model">Данные для записи.</param>
        public sealed override Result<int> Create(IEnumerable<T> model)
        {
            try
            {
                // Null or empty input is rejected before the closed check and before any delete,
                // so nothing is trimmed.
                if (model == null || !model.Any())
                {
                    return new Result<int>((int) DbErrorEnum.Other, "Данные на запись в базу данных не корректны.");
                }

                if (IsClosed())
                {
                    return new Result<int>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                return WriteData(model);
            }
            catch (Exception e)
            {
                // Any failure during trimming or insert is reported as a Write error with the
                // exception message.
                return new Result<int>((int) DbErrorEnum.Write, e.Message);
            }
        }

        /// <summary>
        /// Возвращает последние данные из базы.
        /// </summary>
        protected sealed override TDataDb GetLastItem()
        {
            long minTime = GetLastMinTime().Ticks;
            // This uses the same windowed query as ReadLastData, so the base class sees only rows
            // inside GetLastMinTime.
            return Db
                .Query<TDataDb>($"SELECT * FROM {typeof(TDataDb).Name} WHERE DateTime >= ? ORDER BY DateTime DESC LIMIT 1", minTime)
                .FirstOrDefault();
        }
        #endregion
        #region IBaseDataDbManager<T> Implementation
        #region Get

        #region By Id


        /// <summary>
        /// Вернуть все данные из базы данных по идентификатору за всё допустимое доступное время.
        /// </summary>
        /// <param name="id">Идентификатор значения для которого необходимо получать данные.</param>
        public Result<IEnumerable<T>> GetAll(int id)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IEnumerable<T>>((int) DbErrorEnum.Closed, GetDbClosedError());
                }
                
                // With no start given, per-channel reads are limited to the read window.
                return new Result<IEnumerable<T>>(ReadData(id));
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<T>>((int) DbErrorEnum.Sql, e.Message);
            }
        }

        /// <summary>
        /// Вернуть все данные из базы данных, начиная с определённого времени.
        /// </summary>
        /// <param name="startTime">Неотрицательное начальное значение времени в тиках.</param>
        public Result<IEnumerable<T>> GetAll(long startTime)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IEnumerable<T>>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                return new Result<IEnumerable<T>>(ReadData(startTime));
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<T>>((int) DbErrorEnum.Sql, e.Message);
            }
        }

        /// <summary>
        /// Вернуть все данные из базы данных за определённый период по идентификатору.
        /// </summary>
        /// <param name="id">Идентификатор значения для которого необходимо получать данные.</param>
        /// <param name="startTime">Неотрицательное начальное значение времени в тиках.</param>
        public Result<IEnumerable<T>> GetAll(int id, long startTime)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IEnumerable<T>>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                return new Result<IEnumerable<T>>(ReadData(id, startTime));
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<T>>((int) DbErrorEnum.Sql, e.Message);
            }
        }

        /// <summary>
        /// Вернуть все данные из базы данных за определённый период.
        /// </summary>
        /// <param name="startTime">Неотрицательное начальное значение времени в тиках.</param>
        /// <param name="endTime">Неотрицательное конечное значение времени в тиках.</param>
        public Result<IEnumerable<T>> GetAll(long startTime, long endTime)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IEnumerable<T>>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                return new Result<IEnumerable<T>>(ReadData(startTime, endTime));
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<T>>((int) DbErrorEnum.Sql, e.Message);
            }
        }

        /// <summary>
        /// Вернуть все данные из базы данных за определённый период по идентификатору.
        /// </summary>
        /// <param name="id">Идентификатор значения для которого необходимо получать данные.</param>
        /// <param name="startTime">Неотрицательное начальное значение времени в тиках.</param>
        /// <param name="endTime">Неотрицательное конечное значение времени в тиках.</param>
        public Result<IEnumerable<T>> GetAll(int id, long startTime, long endTime)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IEnumerable<T>>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                return new Result<IEnumerable<T>>(ReadData(id, startTime, endTime));
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<T>>((int) DbErrorEnum.Sql, e.Message);
            }
        }


        /// <summary>
        /// Вернуть данные из базы данных за определённый период. Данные будут отсортированы в порядке возрастания или убывания времени.
        /// </summary>
        /// <param name="startTime">Неотрицательное начальное значение времени в тиках.</param>
        /// <param name="endTime">Неотрицательное конечное значение времени в тиках.</param>
        /// <param name="asc">Сортировать по возрастанию?</param>
        /// <param name="limit">Максимальное количество элементов для возврата. Если 0, то данная опция закрыта.</param>
        public Result<IEnumerable<T>> GetAll(long startTime, long endTime, bool asc, int limit = 0)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IEnumerable<T>>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                return new Result<IEnumerable<T>>(ReadData(startTime, endTime, asc, limit));
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<T>>((int) DbErrorEnum.Sql, e.Message);
            }
        }

        /// <summary>
        /// Вернуть данные из базы данных за определённый период по идентификатору. Данные будут отсортированы в порядке возрастания или убывания времени.
        /// </summary>
        /// <param name="id">Идентификатор значения для которого необходимо получать данные.</param>
        /// <param name="startTime">Неотрицательное начальное значение времени в тиках.</param>
        /// <param name="endTime">Неотрицательное конечное значение времени в тиках.</param>
        /// <param name="asc">Сортировать по возрастанию?</param>
        /// <param name="limit">Максимальное количество элементов для возврата. Если 0, то данная опция закрыта.</param>
        public Result<IEnumerable<T>> GetAll(int id, long startTime, long endTime, bool asc, int limit = 0)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IEnumerable<T>>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                return new Result<IEnumerable<T>>(ReadData(id, startTime, endTime, asc, limit));
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<T>>((int) DbErrorEnum.Sql, e.Message);
            }
        }

        #endregion

        #region By Id's
        
        /// <summary>
        /// Вернуть данные из базы данных за определённый период по списку идентификаторов.
        /// </summary>
        /// <param name="ids">Список идентификаторов для которых необходимо считать данные.</param>
        /// <param name="startTime">Неотрицательное начальное значение времени в тиках.</param>
        /// <param name="endTime">Неотрицательное конечное значение времени в тиках.</param>
        public Result<IDictionary<int, IEnumerable<T>>> GetAll(int[] ids, long startTime, long endTime)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IDictionary<int, IEnumerable<T>>>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                return new Result<IDictionary<int, IEnumerable<T>>>(ReadData(ids, startTime, endTime));
            }
            catch (Exception e)
            {
                return new Result<IDictionary<int, IEnumerable<T>>>((int) DbErrorEnum.Sql, e.Message);
            }
        }
        
        #endregion

        #region Last day

        /// <summary>
        /// Вернуть все данные из базы данных за последние сутки.
        /// </summary>
        public Result<IEnumerable<T>> GetByLastDay()
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IEnumerable<T>>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                // "Last day" is a rolling 24 hours back from now, not a calendar day.
                var startTime = GetDayBefore().Ticks;
                return new Result<IEnumerable<T>>(ReadData(startTime));
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<T>>((int) DbErrorEnum.Sql, e.Message);
            }
        }

        /// <summary>
        /// Вернуть все данные из базы данных за последние сутки.
        /// </summary>
        /// <param name="id">Идентификатор значения для которого необходимо получать данные.</param>
        public Result<IEnumerable<T>> GetByLastDay(int id)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IEnumerable<T>>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                var startTime = GetDayBefore().Ticks;
                return new Result<IEnumerable<T>>(ReadData(id, startTime));
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<T>>((int) DbErrorEnum.Sql, e.Message);
            }
        }

        #endregion

        #region Today
        /// <summary>
        /// Вернуть все данные из базы данных за текущие сутки.
        /// </summary>
        public Result<IEnumerable<T>> GetByToday()
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IEnumerable<T>>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                // "Today" starts at local midnight. Since the start is positive, the read window
                // does not cut it.
                var startTime = GetToday().Ticks;
                return new Result<IEnumerable<T>>(ReadData(startTime));
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<T>>((int) DbErrorEnum.Sql, e.Message);
            }
        }

        /// <summary>
        /// Вернуть все данные из базы данных за текущие сутки.
        /// </summary>
        /// <param name="id">Идентификатор значения для которого необходимо получать данные.</param>
        public Result<IEnumerable<T>> GetByToday(int id)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IEnumerable<T>>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                var startTime = GetToday().Ticks;
                return new Result<IEnumerable<T>>(ReadData(id, startTime));
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<T>>((int) DbErrorEnum.Sql, e.Message);
            }
        }

        #endregion
        #region Before Date


        /// <summary>
        /// Вернуть все данные из базы данных до указанной даты.
        /// </summary>
        /// <param name="endTime">Неотрицательное конечное значение времени в тиках.</param>
        /// <param name="limit">Максимальное количество элементов для возврата. Если 0, то данная опция закрыта.</param>
        public Result<IEnumerable<T>> GetAllLastBeforeDate(long endTime, int limit = 0)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IEnumerable<T>>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                // The query reads in descending order so the limit keeps the newest rows before
                // endTime. Reversing then hands them back oldest first. A start of 0 means the
                // read window applies.
                return new Result<IEnumerable<T>>(ReadData(0, endTime, false, limit).Reverse());
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<T>>((int) DbErrorEnum.Sql, e.Message);
            }
        }
        
        /// <summary>
        /// Вернуть все данные из базы данных за определённый промежуток времени.
        /// </summary>
        /// <param name="startTime">Неотрицательное начальное значение времени в тиках.</param>
        /// <param name="endTime">Неотрицательное конечное значение времени в тиках.</param>
        /// <param name="limit">Максимальное количество элементов для возврата. Если 0, то данная опция закрыта.</param>
        public Result<IEnumerable<T>> GetAllLastBeforeDate(long startTime, long endTime, int limit = 0)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IEnumerable<T>>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                // When startTime is not positive, the read window applies. The newest `limit` rows
                // are returned in ascending order.
                return new Result<IEnumerable<T>>(ReadData(startTime, endTime, false, limit).Reverse());
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<T>>((int) DbErrorEnum.Sql, e.Message);
            }
        }

        /// <summary>
        /// Вернуть все данные из базы данных до указанной даты.
        /// </summary>
        /// <param name="id">Идентификатор значения для которого необходимо получать данные.</param>
        /// <param name="endTime">Неотрицательное конечное значение времени в тиках.</param>
        /// <param name="limit">Максимальное количество элементов для возврата. Если 0, то данная опция закрыта.</param>
        public Result<IEnumerable<T>> GetAllLastBeforeDate(int id, long endTime, int limit = 0)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IEnumerable<T>>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                // This works per channel: it takes the newest `limit` rows before endTime, then
                // returns them in ascending order.
                return new Result<IEnumerable<T>>(ReadData(id, 0, endTime, false, limit).Reverse());
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<T>>((int) DbErrorEnum.Sql, e.Message);
            }
        }

        /// <summary>
        /// Вернуть все данные из базы данных за определённый промежуток времени.
        /// </summary>
        /// <param name="id">Идентификатор значения для которого необходимо получать данные.</param>
        /// <param name="startTime">Неотрицательное начальное значение времени в тиках.</param>
        /// <param name="endTime">Неотрицательное конечное значение времени в тиках.</param>
        /// <param name="limit">Максимальное количество элементов для возврата. Если 0, то данная опция закрыта.</param>
        public Result<IEnumerable<T>> GetAllLastBeforeDate(int id, long startTime, long endTime, int limit = 0)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IEnumerable<T>>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                // Descending with a limit, then reversed, gives the latest `limit` rows of the
                // range in ascending time.
                return new Result<IEnumerable<T>>(ReadData(id, startTime, endTime, false, limit).Reverse());
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<T>>((int) DbErrorEnum.Sql, e.Message);
            }
        }

        #endregion

        #region First Get

        /// <summary>
        /// Вернуть первое найденное значение по минимально возможному значению времени.
        /// </summary>
        public Result<T> GetFirst()
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<T>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                return new Result<T>(ReadFirstData());
            }
            catch (Exception e)
            {
                return new Result<T>((int) DbErrorEnum.Sql, e.Message);
            }
        }

        /// <summary>
        /// Вернуть первое найденное значение по минимально возможному значению времени.
        /// </summary>
        /// <param name="id">Идентификатор значения для которого необходимо получать данные.</param>
        public Result<T> GetFirst(int id)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<T>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                return new Result<T>(ReadFirstData(id));
            }
            catch (Exception e)
            {
                return new Result<T>((int) DbErrorEnum.Sql, e.Message);
            }
        }

        /// <summary>
        /// Вернуть первое найденное значение по определённому минимальному значению времени.
        /// <para>Если значение времени больше установленного по умолчанию, то будет возвращено первое найденное значение по определённому минимуму времени.</para>
        /// <para>Если значение времени меньше установленного по умолчанию, то будет возвращено первое найденное значение по установленнму по умолчанию минимуму времени.</para>
        /// </summary>
        /// <param name="startTime">Неотрицательное начальное значение времени в тиках.</param>
        public Result<T> GetFirst(long startTime)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<T>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                return new Result<T>(ReadFirstData(startTime));
            }
            catch (Exception e)
            {
                return new Result<T>((int) DbErrorEnum.Sql, e.Message);
            }
        }

        /// <summary>
        /// Вернуть первое найденное значение по определённому минимальному значению времени.
        /// <para>Если значение времени больше установленного по умолчанию, то будет возвращено первое найденное значение по определённому минимуму времени.</para>
        /// <para>Если значение времени меньше установленного по умолчанию, то будет возвращено первое найденное значение по установленнму по умолчанию минимуму времени.</para>
        /// </summary>
        /// <param name="id">Идентификатор значения для которого необходимо получать данные.</param>
        /// <param name="startTime">Неотрицательное начальное значение времени в тиках.</param>
        public Result<T> GetFirst(int id, long startTime)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<T>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                return new Result<T>(ReadFirstData(id, startTime));
            }
            catch (Exception e)
            {
                return new Result<T>((int) DbErrorEnum.Sql, e.Message);
            }
        }

        #endregion

        #region Last Get
        /// <summary>
        /// Вернуть последнее найденное значение по максимально возможному значению времени.
        /// </summary>
        public Result<T> GetLast()
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<T>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                return new Result<T>(ReadLastData());
            }
            catch (Exception e)
            {
                return new Result<T>((int) DbErrorEnum.Sql, e.Message);
            }
        }
        
        /// <summary>
        /// Вернуть последнее найденное значение по максимально возможному значению времени.
        /// </summary>
        /// <param name="id">Идентификатор значения для которого необходимо получать данные.</param>
        public Result<T> GetLast(int id)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<T>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                return new Result<T>(ReadLastData(id));
            }
            catch (Exception e)
            {
                return new Result<T>((int) DbErrorEnum.Sql, e.Message);
            }
        }

        /// <summary>
        /// Вернуть последнее найденное значение по определённому максимальному значению времени.
        /// </summary>
        /// <param name="endTime">Неотрицательное конечное значение времени в тиках.</param>
        public Result<T> GetLast(long endTime)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<T>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                return new Result<T>(ReadLastData(endTime));
            }
            catch (Exception e)
            {
                return new Result<T>((int) DbErrorEnum.Sql, e.Message);
            }
        }

        /// <summary>
        /// Вернуть последнее найденное значение по определённому максимальному значению времени.
        /// </summary>
        /// <param name="id">Идентификатор значения для которого необходимо получать данные.</param>
        /// <param name="endTime">Неотрицательное конечное значение времени в тиках.</param>
        public Result<T> GetLast(int id, long endTime)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<T>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                return new Result<T>(ReadLastData(id, endTime));
            }
            catch (Exception e)
            {
                return new Result<T>((int) DbErrorEnum.Sql, e.Message);
            }
        }

        #endregion

        #region ASC or DESC

        /// <summary>
        /// Вернуть все данные из базы данных.
        /// </summary>
        /// <param name="limit">Лимит элементов для получения.</param>
        /// <param name="order">Порядок сортировки. Если true, то сортировка происходит в порядке прямого возрастания времени. Если false, то в порядке убывания времени.</param>
        public Result<IEnumerable<T>> GetAll(int limit, bool order)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IEnumerable<T>>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                // This query ignores the read window and reads the whole table. In SQLite a
                // negative LIMIT means no limit, while 0 returns no rows.
                var sqlResult = Db.Query<TDataDb>($"SELECT * FROM {typeof(TDataDb).Name} ORDER BY DateTime {(order ? "ASC" : "DESC")} LIMIT ?", limit);
                return new Result<IEnumerable<T>>(ConvertData(sqlResult));
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<T>>((int) DbErrorEnum.Sql, e.Message);
            }
        }

        #endregion
        #endregion
        #region Remove
        /// <summary>
        /// Удаление значений в базе данных за определённый промежуток времени.
        /// </summary>
        /// <param name="startTime">Неотрицательное начальное значение времени в тиках.</param>
        /// <param name="endTime">Неотрицательное конечное значение времени в тиках.</param>
        /// <param name="limit">Количество элементов для получения, после которых произойдёт их удаление. Если 0, то данная опция закрыта.</param>
        public Result<int> Remove(long startTime, long endTime, int limit = 0)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<int>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                //! Если лимит больше 0, то удаляем по лимиту.
                if (limit > 0)
                {
                    // This takes the oldest `limit` rows ordered by ascending time, with no window
                    // filter.
                    var sqlLimitResult = GetAll(limit, true);
                    if (sqlLimitResult.IsError)
                    {
                        return new Result<int>(sqlLimitResult.ErrorCode, sqlLimitResult.Message);
                    }

                    // An empty table deletes nothing and returns 0.
                    if (!sqlLimitResult.Data.Any())
                    {
                        return new Result<int>(0);
                    }

                    // The last of those rows is the newest of the oldest `limit`. Deleting
                    // everything at or before its time also removes any other rows that share the
                    // same timestamp. In this branch startTime and endTime are ignored.
                    var lastDataIndex = sqlLimitResult.Data.Last();
                    return new Result<int>(Db.Execute($"DELETE FROM {typeof(TDataDb).Name} WHERE DateTime <= ? ", lastDataIndex.DateTime));
                }

                // The range is half-open [startTime, endTime), so a row exactly at endTime is
                // kept.
                var deleteCount = Db.Execute($"DELETE FROM {typeof(TDataDb).Name} WHERE DateTime >= ? AND DateTime < ?", startTime, endTime);
                return new Result<int>(deleteCount);
            }
            catch (Exception e)
            {
                // Any exception here, including a failed limit query, is reported with the Open
                // error code.
                return new Result<int>((int) DbErrorEnum.Open, e.Message);
            }
        }

        #endregion
        #region Shift

        /// <summary>
        /// Сместить все значения времени на указанное значение времени.
        /// </summary>
        /// <param name="timeSpan">Значение, на которое нужно сместить все данные.</param>
        public Result<int> ShiftAllByTime(TimeSpan timeSpan)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<int>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                var spanTicks = timeSpan.Ticks;
                // Every row's ticks move by the span, including rows outside the window. A
                // negative span moves data back, and rows that land below the write bound are
                // deleted on the next Create.
                var resultUpdate = Db.Execute($"UPDATE {typeof(TDataDb).Name} SET DateTime = DateTime + ?", spanTicks);
                return new Result<int>(resultUpdate);
            }
            catch (Exception e)
            {
                return new Result<int>((int) DbErrorEnum.Write, e.Message);
            }
        }
        #endregion

        #region Data Limit

        /// <summary>
        /// Сеттер конфигурации лимита по времени (записи и чтение одинаковы).
        /// <para>В зависимости от типа лимита, будут удалены/считаны данные по заданному количеству дней, часов, минут.</para>
        /// </summary>
        /// <param name="dataTimeConf">Конфигурация лимита по времени.</param>
        public void SetDataTimeConf(IDataTimeConf dataTimeConf)
        {
            // ReSharper disable once HeapView.PossibleBoxingAllocation
            writeDataTimeConf = dataTimeConf;
            // ReSharper disable once HeapView.PossibleBoxingAllocation
            readDataTimeConf = dataTimeConf;
        }

        /// <summary>
        /// Сеттер конфигурации лимита по времени (записи и чтение имеют разную конфигурацию).
        /// <para>В зависимости от типа лимита, будут удалены/считаны данные по заданному количеству дней, часов, минут.</para>
        /// </summary>
        /// <param name="writeDataTimeConf">Конфигурация лимита по времени на запись.</param>
        /// <param name="readDataTimeConf">Конфигурация лимита по времени на чтение.</param>
        public void SetDataTimeConf(IDataTimeConf writeDataTimeConf, IDataTimeConf readDataTimeConf)
        {
            // Null is accepted here, and it surfaces only when a bound is next computed.
            this.writeDataTimeConf = writeDataTimeConf;
            this.readDataTimeConf = readDataTimeConf;
        }

        /// <summary>
        /// Сеттер конфигурации лимита по времени на запись.
        /// <para>В зависимости от типа лимита, будут удалены данные по заданному количеству дней, часов, минут.</para>
        /// </summary>
        /// <param name="dataTimeConf">Конфигурация лимита по времени на запись.</param>
        public void SetWriteDataTimeConf(IDataTimeConf dataTimeConf)
        {
            writeDataTimeConf = dataTimeConf;
        }

        /// <summary>
        /// Сеттер конфигурации лимита по времени на чтение.
        /// <para>В зависимости от типа лимита, будут считаны данные по заданному количеству дней, часов, минут.</para>
        /// </summary>
        /// <param name="dataTimeConf">Конфигурация лимита по времени на чтение.</param>
        public void SetReadDataTimeConf(IDataTimeConf dataTimeConf)
        {
            readDataTimeConf = dataTimeConf;
        }
        #endregion

        #endregion

        #region Implementations (BaseDataDbManager<TData>)
        
        /// <summary>
        /// Вернуть первую запись в базе данных по идентификатору.
        /// </summary>
        /// <param name="id">Идентификатор записи, который необходимо получить.</param>
        public sealed override Result<T> Get(long id)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<T>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                // Lookup by row Id is not limited by the time window, so rows older than the read
                // window are still found.
                var sqlResult = Db.FindWithQuery<TDataDb>($"SELECT * FROM {typeof(TDataDb).Name} WHERE Id = ?", id);
                if (sqlResult == null)
                {
                    // A missing Id is an error (NotFind), unlike the windowed readers, which
                    // return a default value.
                    return new Result<T>((int) DbErrorEnum.NotFind, string.Format("Запись с идентификатором {0} в базе данных не найдена.", id));
                }

                return new Result<T>(CreateItem(sqlResult));
            }
            catch (Exception e)
            {
                return new Result<T>((int) DbErrorEnum.Sql, e.Message);
            }
        }
        
        /// <summary>
        /// Вернуть все данные из базы данных.
        /// <para>Возвращаемые данные будут соответствовать максимально возможному периоду хранения данных (зависит от лимита времени).</para>
        /// </summary>
        public sealed override Result<IEnumerable<T>> GetAll()
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IEnumerable<T>>((int) DbErrorEnum.Closed, GetDbClosedError());
                }

                // A start of 0 makes this return the whole read window in ascending order.
                return new Result<IEnumerable<T>>(ReadData());
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<T>>((int) DbErrorEnum.Sql, e.Message);
            }
        }


        /// <summary>
        /// Действие до начала записи данных в базу данных (Create(...)).
        /// <para>Перед записью произойдёт удаление записей старше лимита времени на запись.</para>
        /// </summary>
        /// <param name="count">Количество записываемых данных.</param>
        protected override Result<int> OnCreating(int count)
        {
            var minTime = GetWriteMinTimeByLimit();
            // Start 0 with limit 0 deletes every row with ticks below the write bound, so exactly
            // the rows the write filter would reject are removed.
            return Remove(0, minTime.Ticks, 0);
        }

        /// <summary>
        /// Условие создания данных.
        /// </summary>
        /// <param name="model">Данные для проверки.</param>
        /// <returns>True - можно создавать данные. False - нельзя создавать данные.</returns>
        protected override bool OnCreatingCondition(T model)
        {
            var minTime = GetWriteMinTimeByLimit();
            // This uses the same bound as WriteData, so the condition and the actual insert filter
            // accept the same items.
            return model.DateTime >= minTime.Ticks;
        }
        #endregion

        #region Read Methods

        #region Data

        /// <summary>
        /// Вернуть все данные, за определённый период.
        /// <para>Данные рассчитываются по типу лимита, установленного в начале.</para>
        /// </summary>
        /// <param name="startTime">Неотрицательное начальное значение времени в тиках. По умолчанию минимально возможное значение.</param>
        private IEnumerable<T> ReadData(long startTime = 0)
        {
            // Results are always in ascending time order. A default start of 0 restricts them to
            // the read window.
            var minTime = GetMinTime(startTime);
            var data = Db.Query<TDataDb>($"SELECT * FROM {typeof(TDataDb).Name} WHERE DateTime >= ? ORDER BY DateTime", minTime);
            return ConvertData(data);
        }

        /// <summary>
        /// Вернуть все данные, начиная с определённого времени по Id.
        /// <para>Данные рассчитываются по типу лимита, установленного в начале.</para>
        /// </summary>
        /// <param name="id">Идентификатор данных.</param>
        /// <param name="startTime">Неотрицательное начальное значение времени в тиках.</param>
        private IEnumerable<T> ReadData(int id, long startTime = 0)
        {
            var minTime = GetMinTime(startTime);
            // GetDataIdName supplies the channel column name, which is placed into the SQL text.
            // Only values are bound as parameters.
            var data = Db.Query<TDataDb>($"SELECT * FROM {typeof(TDataDb).Name} WHERE DateTime >= ? AND {GetDataIdName()} = ? ORDER BY DateTime", minTime, id);
            return ConvertData(data);
        }

        /// <summary>
        /// Вернуть все данные, за определённый период.
        /// <para>Данные рассчитываются по типу лимита, установленного в начале.</para>
        /// </summary>
        /// <param name="startTime">Неотрицательное начальное значение времени в тиках. По умолчанию минимально возможное значение.</param>
        /// <param name="endTime">Неотрицательное конечное значение времени в тиках.</param>
        private IEnumerable<T> ReadData(long startTime, long endTime)
        {
            var minTime = GetMinTime(startTime);
            // The end bound is exclusive, matching the Remove range.
            var data = Db.Query<TDataDb>($"SELECT * FROM {typeof(TDataDb).Name} WHERE DateTime >= ? AND DateTime < ? ORDER BY DateTime", minTime, endTime);
            return ConvertData(data);
        }


        /// <summary>
        /// Вернуть все данные, начиная с определённого времени по Id.
        /// <para>Данные рассчитываются по типу лимита, установленного в начале.</para>
        /// </summary>
        /// <param name="id">Идентификатор данных.</param>
        /// <param name="startTime">Неотрицательное начальное значение времени в тиках.</param>
        /// <param name="endTime">Неотрицательное конечное значение времени в тиках.</param>
        private IEnumerable<T> ReadData(int id, long startTime, long endTime)
        {
            var minTime = GetMinTime(startTime);
            var data = Db.Query<TDataDb>($"SELECT * FROM {typeof(TDataDb).Name} WHERE DateTime >= ? AND DateTime < ? AND {GetDataIdName()} = ? ORDER BY DateTime", minTime, endTime, id);
            return ConvertData(data);
        }

        /// <summary>
        /// Вернуть данные, за определённый период.
        /// <para>Данные рассчитываются по типу лимита, установленного в начале.</para>
        /// </summary>
        /// <param name="startTime">Неотрицательное начальное значение времени в тиках. По умолчанию минимально возможное значение.</param>
        /// <param name="endTime">Неотрицательное конечное значение времени в тиках.</param>
        /// <param name="asc">Сортировать по возрастанию?</param>
        /// <param name="limit">Максимальное количество элементов для возврата. Если 0, то данная опция закрыта.</param>
        private IEnumerable<T> ReadData(long startTime, long endTime, bool asc, int limit = 0)
        {
            var minTime = GetMinTime(startTime);
            // Here the bounds are formatted into the SQL text instead of bound as parameters. They
            // are integers, so the text holds only digits and a sign.
            var query = $"SELECT * FROM {typeof(TDataDb).Name} WHERE DateTime >= {minTime} AND DateTime < {endTime} ORDER BY DateTime";

            if (!asc)
            {
                // Descending order combined with a limit returns the newest rows first.
                query += " DESC";
            }

            // A limit of zero or below leaves the result unbounded.
            if (limit > 0)
            {
                query += $" LIMIT {limit}";
            }

            var data = Db.Query<TDataDb>(query);
            return ConvertData(data);
        }

        /// <summary>
        /// Вернуть данные, начиная с определённого времени по Id.
        /// <para>Данные рассчитываются по типу лимита, установленного в начале.</para>
        /// </summary>
        /// <param name="id">Идентификатор данных.</param>
        /// <param name="startTime">Неотрицательное начальное значение времени в тиках.</param>
        /// <param name="endTime">Неотрицательное конечное значение времени в тиках.</param>
        /// <param name="asc">Сортировать по возрастанию?</param>
        /// <param name="limit">Максимальное количество элементов для возврата. Если 0, то данная опция закрыта.</param>
        private IEnumerable<T> ReadData(int id, long startTime, long endTime, bool asc, int limit = 0)
        {
            var minTime = GetMinTime(startTime);
            // The id is also formatted directly into the SQL text as an integer.
            var query = $"SELECT * FROM {typeof(TDataDb).Name} WHERE DateTime >= {minTime} AND DateTime < {endTime} AND {GetDataIdName()} = {id} ORDER BY DateTime";

            if (!asc)
            {
                query += " DESC";
            }

            if (limit > 0)
            {
                query += $" LIMIT {limit}";
            }

            var data = Db.Query<TDataDb>(query);
            return ConvertData(data);
        }

        #endregion
        #region Data by Id's

        /// <summary>
        /// Вернуть все данные, по списку id.
        /// <para>Данные рассчитываются по типу лимита, установленного в начале.</para>
        /// </summary>
        /// <param name="ids">Идентификаторы для получения данных.</param>
        /// <param name="startTime">Неотрицательное начальное значение времени в тиках.</param>
        /// <param name="endTime">Неотрицательное конечное значение времени в тиках.</param>
        private IDictionary<int, IEnumerable<T>> ReadData(int[] ids, long startTime, long endTime)
        {
            // Each id gets its own query. A duplicate id overwrites the same key, an empty array
            // gives an empty dictionary, and a null array throws, which the caller reports as a
            // Sql error.
            IDictionary<int, IEnumerable<T>> result = new Dictionary<int, IEnumerable<T>>();
            for (var i = 0; i < ids.Length; i++)
            {
                var id = ids[i];
                result[id] = ReadData(id, startTime, endTime);
            }

            return result;
        }

        #endregion
        #region First Data

        /// <summary>
        /// Вернуть первые данные.
        /// </summary>
        /// <param name="startTime">Неотрицательное начальное значение времени в тиках.</param>
        private T ReadFirstData(long startTime = 0)
        {
            var minTime = GetFirstMinTime(startTime);
            // This takes the earliest row at or after the bound, or default(T) when there is none.
            // For a reference T that default is null inside a successful Result.
            var data = Db.Query<TDataDb>($"SELECT * FROM {typeof(TDataDb).Name} WHERE DateTime >= ? ORDER BY DateTime LIMIT 1", minTime).FirstOrDefault();
            if (data == null)
            {
                return default(T);
            }

            return CreateItem(data);
        }

        /// <summary>
        /// Вернуть первые данные по Id.
        /// </summary>
        /// <param name="id">Идентификатор данных</param>
        /// <param name="startTime">Неотрицательное начальное значение времени в тиках.</param>
        private T ReadFirstData(int id, long startTime = 0)
        {
            var minTime = GetFirstMinTime(startTime);
            var data = Db.Query<TDataDb>($"SELECT * FROM {typeof(TDataDb).Name} WHERE DateTime >= ? AND {GetDataIdName()} = ? ORDER BY DateTime LIMIT 1", minTime, id)
                .FirstOrDefault();
            if (data == null)
            {
                return default(T);
            }

            return CreateItem(data);
        }

        #endregion
        #region Last Data

        /// <summary>
        /// Вернуть последние данные.
        /// </summary>
        private T ReadLastData()
        {
            long minTime = GetLastMinTime().Ticks;
            // This takes the newest row inside the window. Rows older than the window are never
            // returned, even if they are still stored.
            var data = Db.Query<TDataDb>($"SELECT * FROM {typeof(TDataDb).Name} WHERE DateTime >= ? ORDER BY DateTime DESC LIMIT 1", minTime).FirstOrDefault();
            if (data == null)
            {
                return default(T);
            }

            return CreateItem(data);
        }
        /// <summary>
        /// Вернуть последние данные по Id.
        /// </summary>
        /// <param name="id">Идентификатор данных.</param>
        private T ReadLastData(int id)
        {
            long minTime = GetLastMinTime().Ticks;
            var data = Db.Query<TDataDb>($"SELECT * FROM {typeof(TDataDb).Name} WHERE DateTime >= ? AND {GetDataIdName()} = ? ORDER BY DateTime DESC LIMIT 1", minTime, id)
                .FirstOrDefault();
            if (data == null)
            {
                return default(T);
            }

            return CreateItem(data);
        }

        /// <summary>
        /// Вернуть последние данные перед определённым временем.
        /// <para>Данные ищутся с максимального допустимого периода значений (зависит от лимита времени).</para>
        /// </summary>
        /// <param name="endTime">Предел значений до которого нужно получить данные. Неотрицательное конечное значение времени в тиках.</param>
        private T ReadLastData(long endTime)
        {
            long minTime = GetLastMinTime().Ticks;
            // If the window start is already past endTime, no row can match, so this returns
            // default(T) without querying.
            if (minTime > endTime)
            {
                return default(T);
            }

            // The end bound is exclusive, so a row exactly at endTime is not treated as "last
            // before".
            var data = Db.Query<TDataDb>($"SELECT * FROM {typeof(TDataDb).Name} WHERE DateTime >= ? AND DateTime < ? ORDER BY DateTime DESC LIMIT 1", minTime, endTime)
                .FirstOrDefault();
            if (data == null)
            {
                return default(T);
            }

            return CreateItem(data);
        }

        /// <summary>
        /// Вернуть последние данные перед определённым временем по Id.
        /// <para>Данные ищутся с максимального допустимого периода значений (зависит от лимита времени).</para>
        /// </summary>
        /// <param name="id">Идентификатор данных.</param>
        /// <param name="endTime">Предел значений до которого нужно получить данные. Неотрицательное конечное значение времени в тиках.</param>
        private T ReadLastData(int id, long endTime)
        {
            long minTime = GetLastMinTime().Ticks;
            if (minTime > endTime)
            {
                return default(T);
            }

            var data = Db.Query<TDataDb>($"SELECT * FROM {typeof(TDataDb).Name} WHERE DateTime >= ? AND DateTime < ? AND {GetDataIdName()} = ? ORDER BY DateTime DESC LIMIT 1", minTime, endTime, id)
                .FirstOrDefault();
            if (data == null)
            {
                return default(T);
            }

            return CreateItem(data);
        }

        #endregion

        #endregion

        #region Write Methods

        #region Data
        
        /// <summary>
        /// Записать данные в каналы.
        /// </summary>
        /// <param name="model">Данные для записи.</param>
        private Result<int> WriteData(IEnumerable<T> model)
        {
            // Old rows are deleted before the insert, so the table never holds data older than the
            // write window, even when the whole batch is rejected. If the delete fails, nothing is
            // inserted.
            var result = OnCreating(model.Count());
            if (result.IsError)
            {
                return result;
            }

            // The bound is taken again after the delete. A batch written across an hour or minute
            // boundary is therefore filtered against the newer, later bound.
            var minTime = GetWriteMinTimeByLimit();

            var addData = new List<TDataDb>();
            foreach (var data in model)
            {
                // A DateTime of zero means "now". Such an item is stamped with the current local
                // time in ticks, which also changes the caller's object.
                if (data.DateTime == 0)
                {
                    data.GetType().GetProperty("DateTime")?.SetValue(data, DateTime.Now.Ticks);
                }

                // Items older than the write window are dropped without error, so the returned
                // count can be lower than the batch size.
                if (data.DateTime >= minTime.Ticks)
                {
                    var addItem = (TDataDb) (object) CreateDbData(data);
                    addData.Add(addItem);
                }
            }

            // When every item was filtered out, the result is 0 with no error, and the table has
            // still been trimmed.
            if (!addData.Any())
            {
                return new Result<int>(0);
            }

            // All rows go in one call, and the true flag asks SQLite-net to wrap them in a
            // transaction, so the batch is inserted as a whole or not at all.
            return new Result<int>(Db.InsertAll(addData, typeof(TDataDb), true));
        }

        #endregion

        #endregion
        #region DateTime

        /// <summary>
        /// Вернуть дату и время вчерашнего дня текущей даты.
        /// </summary>
        protected DateTime GetDayBefore()
        {
            // This is the local time one day ago to the tick, not the start of yesterday.
            return DateTime.Now.AddDays(-1);
        }

        /// <summary>
        /// Вернуть дату и время на сегодняшнюю дату.
        /// </summary>
        protected DateTime GetToday()
        {
            // This is local midnight, with the time part set to zero.
            return DateTime.Today;
        }

        /// <summary>
        /// Вернуть минимальное время чтения. Если переданное значение больше 0, то минимальное время равное переданному. Если меньше, то минимальное время по конфигурации.
        /// </summary>
        /// <param name="startTime">Переданное время.</param>
        protected long GetMinTime(long startTime)
        {
            // Only a positive start overrides the window. A zero or negative start means "from the
            // configured read bound". A positive start is used as given, even if it is older than
            // the window.
            if (startTime > 0)
            {
                return startTime;
            }

            return GetMinTimeByLimit().Ticks;
        }

        /// <summary>
        /// Вернуть минимальное время чтения. Если переданное значение больше 0, то минимальное время равное переданному. Если меньше, то минимальное время по конфигурации.
        /// </summary>
        /// <param name="startTime">Переданное время.</param>
        protected long GetFirstMinTime(long startTime)
        {
            // This mirrors GetMinTime but falls back through the virtual GetLastMinTime, so a
            // subclass override changes first-item lookups too.
            if (startTime > 0)
            {
                return startTime;
            }

            return GetLastMinTime().Ticks;
        }

        /// <summary>
        /// Вернуть значение времени, отталкиваясь от конфигурации времени для чтения.
        /// </summary>
        protected DateTime GetMinTimeByLimit()
        {
            // A null read configuration makes this line throw. Public readers catch the exception
            // and return it as a Sql error instead of data.
            switch (readDataTimeConf.Type)
            {
                case DataTimeType.days:
                    // With an unsigned Value, ulong.MaxValue * Value wraps modulo 2^64 to 2^64 -
                    // Value, and the cast to long turns that into -Value. For example, Value 3
                    // gives AddDays(-3), which is three days before local midnight today.
                    return DateTime.Today.AddDays((long) (ulong.MaxValue * readDataTimeConf.Value));
                case DataTimeType.hours:
                    var now = DateTime.Now;
                    // The current time is truncated to the whole hour before stepping back. For
                    // example, at 14:37 with Value 2, the bound is 12:00 today.
                    return new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0)
                        .AddHours((long) (ulong.MaxValue * readDataTimeConf.Value));
                case DataTimeType.minutes:
                    now = DateTime.Now;
                    // The current time is truncated to the whole minute before stepping back. For
                    // example, at 14:37:50 with Value 5, the bound is 14:32:00.
                    return new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0)
                        .AddMinutes((long) (ulong.MaxValue * readDataTimeConf.Value));
                default:
                    // Any configuration type not handled above falls back to local midnight two
                    // days ago.
                    return DateTime.Today.AddDays(-2);
            }
        }

        /// <summary>
        /// Вернуть значение времени, отталкиваясь от конфигурации времени для записи.
        /// </summary>
        protected DateTime GetWriteMinTimeByLimit()
        {
            // A null write configuration makes this line throw. Create then reports it as a Write
            // error.
            switch (writeDataTimeConf.Type)
            {
                case DataTimeType.days:
                    // This uses the same wrap-around negation as the read bound: an unsigned Value
                    // of N yields N days before local midnight today. Rows older than this are
                    // deleted and rejected on write.
                    return DateTime.Today.AddDays((long) (ulong.MaxValue * writeDataTimeConf.Value));
                case DataTimeType.hours:
                    var now = DateTime.Now;
                    // The current time is truncated to the hour, so the write window always starts
                    // on an hour boundary.
                    return new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0)
                        .AddHours((long) (ulong.MaxValue * writeDataTimeConf.Value));
                case DataTimeType.minutes:
                    now = DateTime.Now;
                    // The current time is truncated to the minute, so the write window always
                    // starts on a minute boundary.
                    return new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0)
                        .AddMinutes((long) (ulong.MaxValue * writeDataTimeConf.Value));
                default:
                    // Unhandled configuration types keep two days of data before local midnight.
                    return DateTime.Today.AddDays(-2);
            }
        }

        /// <summary>
        /// Вернуть минимальное значение времени для последних данных из таблицы.
        /// </summary>
        protected virtual DateTime GetLastMinTime()
        {
            // The default "last" bound is the read window. Subclasses may widen or narrow it for
            // first and last lookups only.
            return GetMinTimeByLimit();
        }
        #endregion
        #region Private Fields

        private IDataTimeConf writeDataTimeConf;
        private IDataTimeConf readDataTimeConf;
        #endregion
        #region Abstract Methods

        /// <summary>
        /// The returned column name is put into SQL text as is, and it must be the channel id
        /// column of TDataDb.
        /// </summary>
        protected abstract string GetDataIdName();
        #endregion
    }
}
