using Jalmenex.Base;
using Registrator.DAL.Db.Models;
using System;
using System.Collections.Generic;

namespace Registrator.DAL.Db.Manager
{
    /// <summary>
    /// Тип периода считывания и записи в базу данных
    /// </summary>
    public enum DataTimeType
    {
        /// <summary>
        /// Дни
        /// </summary>
        days,
        /// <summary>
        /// Часы
        /// </summary>
        hours,
        /// <summary>
        /// Минуты
        /// </summary>
        minutes
    }

    /// <summary>
    /// Интерфейс периода считывания и записи в базу данных
    /// </summary>
    public interface IDataTimeConf
    {
        /// <summary>
        /// Тип периода считывания и записи в базу данных
        /// </summary>
        DataTimeType Type { get; }
        /// <summary>
        /// Значение периода для считывания
        /// </summary>
        uint Value { get; }

    }

    /// <summary>
    /// Интерфейс менеджера БД записи и чтения базовых данных
    /// </summary>
    /// <typeparam name="T">Тип данных записи и чтения</typeparam>
    public interface IBaseDataDbManager<T> : Jalmenex.Base.Db.IDbManager<T, long> where T: IBaseDataItem<long>
    {
        /// <summary>
        /// Получить данные по идентификатору
        /// </summary>
        /// <param name="id">Идентификатор</param>
        /// <returns>Возвращает перечисление данных</returns>
        Result<IEnumerable<T>> GetAll(int id);
        /// <summary>
        /// Получить данные за промежуток времени
        /// </summary>
        /// <param name="startTime">Начальные дата и время(UTCTicks) искомых данных</param>
        /// <returns>Возвращает перечисление данных</returns>
        Result<IEnumerable<T>> GetAll(long startTime);
        /// <summary>
        /// Получить данные за промежуток времени по идентификатору данных
        /// </summary>       
        /// <param name="id">Идентификатор данных</param>
        /// <param name="startTime">Начальные дата и время(UTCTicks) искомых данных</param>
        /// <returns>Возвращает перечисление данных</returns>
        Result<IEnumerable<T>> GetAll(int id, long startTime);
        /// <summary>
        /// Получить данные за промежуток времени
        /// </summary>
        /// <param name="startTime">Начальные дата и время(UTCTicks) искомых данных</param>
        /// <param name="endTime">Конечные дата и время(UTCTicks) искомых данных</param>
        /// <returns>Возвращает перечисление данных</returns>
        Result<IEnumerable<T>> GetAll(long startTime, long endTime);
        /// <summary>
        /// Получить данные за промежуток времени по идентификатору
        /// </summary>
        /// <param name="id">Идентификатор данных</param>
        /// <param name="startTime">Начальные дата и время(UTCTicks) искомых данных</param>
        /// <param name="endTime">Конечные дата и время(UTCTicks) искомых данных</param>
        /// <returns>Возвращает перечисление данных</returns>
        Result<IEnumerable<T>> GetAll(int id, long startTime, long endTime);
       /// <summary>
       /// Получить данные за промежуток времени
       /// </summary>
       /// <param name="startTime">Начальные дата и время(UTCTicks) искомых данных</param>
       /// <param name="endTime">Конечные дата и время(UTCTicks) искомых данных</param>
       /// <param name="asc">Упорядочить по времени</param>
       /// <returns>Возвращает перечисление данных</returns>
        Result<IEnumerable<T>> GetAll(long startTime, long endTime, bool asc, int limit = 0);
        /// <summary>
        /// Получить данные по идентификатору за промежуток времени
        /// </summary>
        /// <param name="id">Идентификатор данных</param>
        /// <param name="startTime">Начальные дата и время(UTCTicks) искомых данных</param>
        /// <param name="endTime">Конечные дата и время(UTCTicks) искомых данных</param>
        /// <param name="asc">Упорядочить по времени</param>
        /// <returns>Возвращает перечисление данных</returns>
        Result<IEnumerable<T>> GetAll(int id, long startTime, long endTime, bool asc, int limit = 0);
        /// <summary>
        /// Получить данные за промежуток времени по массиву идентификаторов
        /// </summary>
        /// <param name="ids">Массив идентификаторов данных</param>
        /// <param name="startTime">Начальные дата и время(UTCTicks) искомых данных</param>
        /// <param name="endTime">Конечные дата и время(UTCTicks) искомых данных</param>        
        Result<IDictionary<int, IEnumerable<T>>> GetAll(int[] ids, long startTime, long endTime);
        /// <summary>
        /// Получить данные за последние сутки
        /// </summary>
        /// <returns>Возвращает перечисление данных</returns>
        Result<IEnumerable<T>> GetByLastDay();
        /// <summary>
        /// Получить данные за последние сутки по идентификатору
        /// </summary>
        /// <param name="id">Идентификатор данных</param>
        /// <returns>Возвращает перечисление данных</returns>
        Result<IEnumerable<T>> GetByLastDay(int id);
        /// <summary>
        /// Получить данные за текущие сутки
        /// </summary>
        /// <returns>Возвращает перечисление данных</returns>
        Result<IEnumerable<T>> GetByToday();
        /// <summary>
        /// Получить данные за текущие сутки по идентификатору
        /// </summary>
        /// <param name="id">Идентификатор данных</param>
        /// <returns>Возвращает перечисление данных</returns>
        Result<IEnumerable<T>> GetByToday(int id);

        /// <summary>
        /// Получить данные до конечной даты и времени
        /// </summary>
        /// <param name="endTime">Конечная дата и время</param>
        /// <param name="limit">Ограничение кол-ва записей (количество последних данных)</param>
        /// <returns>Возвращает перечисление данных</returns>
        Result<IEnumerable<T>> GetAllLastBeforeDate(long endTime, int limit = 0);

        /// <summary>
        /// Получить данные в определенном интервале до конечной даты и времени
        /// </summary>
        /// <param name="startTime">Начальная дата и время</param>
        /// <param name="endTime">Конечная дата и время</param>
        /// <param name="limit">Ограничение кол-ва записей (количество последних данных)</param>
        /// <returns>Возвращает перечисление данных</returns>
        Result<IEnumerable<T>> GetAllLastBeforeDate(long startTime, long endTime, int limit = 0);

        /// <summary>
        /// Получить данные по идентификатору до конечной даты и времени
        /// </summary>
        /// <param name="id">Источник данных</param>
        /// <param name="endTime">Конечная дата и время</param>
        /// <param name="limit">Ограничение кол-ва записей (количество последних данных)</param>
        /// <returns>Возвращает перечисление данных</returns>
        Result<IEnumerable<T>> GetAllLastBeforeDate(int id, long endTime, int limit = 0);

        /// <summary>
        /// Получить данные по идентификатору в определенном интервале до конечной даты и времени
        /// </summary>       
        /// <param name="id">Источник данных</param>
        /// <param name="startTime">Начальная дата и время</param>
        /// <param name="endTime">Конечная дата и время</param>
        /// <param name="limit">Ограничение кол-ва записей (количество последних данных)</param>
        /// <returns>Возвращает перечисление данных</returns>
        Result<IEnumerable<T>> GetAllLastBeforeDate(int id, long startTime, long endTime, int limit = 0);

        /// <summary>
        /// Получить первые данные
        /// </summary>      
        /// <returns>Возвращает данные</returns>
        Result<T> GetFirst();

        /// <summary>
        /// Получить первые данные за текущие сутки для определенного канала
        /// </summary>
        /// <param name="id">Источник данных</param>
        /// <returns>Возвращает данные</returns>
        Result<T> GetFirst(int id);

        /// <summary>
        /// Получить первые данные по идентификатору
        /// </summary>
        /// <param name="startTime">Начальная дата и время</param>
        /// <returns>Возвращает данные</returns>
        Result<T> GetFirst(long startTime);

        /// <summary>
        /// Получить первые данные по идентификатору
        /// </summary>
        /// <param name="id">Источник данных</param>
        /// <param name="startTime">Начальная дата и время</param>
        /// <returns>Возвращает данные</returns>
        Result<T> GetFirst(int id, long startTime);

        /// <summary>
        /// Получить последние данные
        /// </summary>      
        /// <returns>Возвращает данные</returns>
        Result<T> GetLast();

        /// <summary>
        /// Получить последние данные за текущие сутки для определенного канала
        /// </summary>
        /// <param name="id">Источник данных</param>
        /// <returns>Возвращает данные</returns>
        Result<T> GetLast(int id);

        /// <summary>
        /// Получить последние данные
        /// </summary>   
        /// <param name="endTime">Конечная дата и время </param>
        /// <returns>Возвращает данные</returns>
        Result<T> GetLast(long endTime);
        /// <summary>
        /// Получить последние данные
        /// </summary>
        /// <param name="id">Идентификатор данных</param>
        /// <param name="endTime">Конечная дата и время </param>
        /// <returns>Возвращает данные</returns>
        Result<T> GetLast(int id, long endTime);

        /// <summary>
        /// Получить данные c указанным количеством записей
        /// </summary>
        /// <param name="limit">Ограничение по количеству получаемых записей</param>
        /// <param name="order">асцендент/дизцендент</param>
        /// <returns>Возвращает данные</returns>
        Result<IEnumerable<T>> GetAll(int limit, bool order);
        /// <summary>
        /// Удалить данные за промежуток времени
        /// </summary>
        /// <param name="startTime">Начальные дата и время(UTCTicks) искомых данных</param>
        /// <param name="endTime">Конечные дата и время(UTCTicks) искомых данных</param>
        /// <param name="limit">Ограничение количества удаляемых записей</param>
        /// <returns>Возвращает кол-во удаленных записей</returns>
        Result<int> Remove(long startTime, long endTime, int limit = 0);

        /// <summary>
        /// Сместить все данные по времени
        /// </summary>
        /// <param name="timeSpan">Смещение времени</param>
        /// <returns>Возвращает количество записей</returns>
        Result<int> ShiftAllByTime(TimeSpan timeSpan);
        /// <summary>
        /// Установить конфигурацию первода считывания и записи данных (в чтение/запись заголовка и данных)
        /// </summary>
        /// <param name="dataTimeConf">Конфигурация периода считывания и записи данных</param>
        void SetDataTimeConf(IDataTimeConf dataTimeConf);
        /// <summary>
        /// Установить конфигурацию первода считывания и записи данных
        /// </summary>
        /// <param name="writeDataTimeConf">Конфигурация периода считывания данных</param>
        /// <param name="readDataTimeConf">Конфигурация периода записи данных</param>
        void SetDataTimeConf(IDataTimeConf writeDataTimeConf, IDataTimeConf readDataTimeConf);
        /// <summary>
        /// Установить конфигурацию первода считывания заголовка и данных
        /// </summary>
        /// <param name="dataTimeConf">Конфигурация периода считывания данных</param>
        void SetWriteDataTimeConf(IDataTimeConf dataTimeConf);
        /// <summary>
        /// Установить конфигурацию первода записи заголовка и данных
        /// </summary>
        /// <param name="dataTimeConf">Конфигурация периода записи данных</param>
        void SetReadDataTimeConf(IDataTimeConf dataTimeConf);
    }

    /// <summary>
    /// Интерфейс менеджера БД записи и чтения базовых данных с типом записи в базе данных
    /// </summary>
    /// <typeparam name="TDataDb">Тип записи в базе данных</typeparam>
    /// <typeparam name="T">Тип данных записи и чтения</typeparam>
    public interface IBaseDataDbManager<TDataDb, T> : IBaseDataDbManager<T>, IDbRWManager<TDataDb, T, long> where T : IBaseDataItem<long> where TDataDb : class, IBaseDbData<T, long>, new()
    {
    }
}
