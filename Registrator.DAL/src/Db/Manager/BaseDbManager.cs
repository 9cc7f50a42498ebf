/*
 * Stores and reads records of one entity type in a SQLite table through the sqlite-net connection
 * held by BaseSqlDbManager, using the row type's name as the table name. Models of type T become
 * rows of type TDataDb in one of two ways: when IsCopyData is set, the abstract CreateDbData and
 * CreateData copy between them; otherwise the model object itself is cast to the row type. Each
 * public operation first checks IsClosed and catches exceptions, so failures come back as a Result
 * holding a numeric code and a message rather than as thrown exceptions. The protected helpers
 * build SQL text in which column names, the joining condition and LIMIT are pasted in directly,
 * while the compared values are bound through "?" parameters. Subclasses supply bulk Create,
 * GetLastItem and the two conversions, and can hook into single-record creation through OnCreating
 * and OnCreatingCondition.
 */
using Jalmenex.Base;
using Jalmenex.Base.Db;
using Registrator.DAL.Db.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using IDbManager = Jalmenex.Base.Db.IDbManager;

namespace Registrator.DAL.Db.Manager
{
    /// <summary>
    /// Generic manager for the table of TDataDb rows. TId must be a value type so that default(TId)
    /// can serve as the "nothing written" id, and IComparable so the bulk Edit can sort rows by Id.
    /// </summary>
    public abstract class BaseDbManager<TDataDb, T, TId> : BaseSqlDbManager,
        IDbRWManager<TDataDb, T, TId>
        where TDataDb : class, IBaseDbData<T, TId>, new()
        where T : IBaseData<TId>
        where TId : struct, IConvertible, IComparable
    {

        /// <summary>
        /// isOpened defaults to true here, while the base class defaults it to false, so a new
        /// manager connects and runs CreateTables at once unless the caller asks otherwise.
        /// </summary>
        public BaseDbManager(string path, bool isCopyData = false, bool isOpened = true) : base(path, isCopyData, isOpened) { }


        /// <summary>
        /// Sealed so every subclass gets exactly one table, the one for TDataDb. Open treats only
        /// an error result as failure, so an existing table, which gives a false value, still opens
        /// normally.
        /// </summary>
        protected sealed override Result<bool> CreateTables()
        {
            // A locked database is retried for up to one second before the call fails.
            Db.BusyTimeout = TimeSpan.FromSeconds(1.0);
            return new Result<bool>(Db.CreateTable<TDataDb>() == CreateTableResult.Created);
        }

        /// <summary>
        /// Inserts one record and returns its new Id. The checks run in this order: null model
        /// gives code 4, a closed database gives code 5, an OnCreating error is passed on, and a
        /// false OnCreatingCondition skips the insert. A skipped insert, an insert of zero rows and
        /// a missing last item all return default(TId) with no error code. Exceptions give code 3
        /// carrying the full ex.ToString() text, while the Edit overloads keep only ex.Message.
        /// </summary>
        public Result<TId> Create(T model)
        {
            try
            {
                if (model == null)
                {
                    return new Result<TId>(4, "Данные на запись в базу данных не корректны.");
                }
                else if (IsClosed())
                {
                    return new Result<TId>(5, GetDbClosedError());
                }
                else
                {
                    // Single-record creation asks the hook about a count of 1. An override can
                    // refuse the creation by returning an error.
                    var countResult = OnCreating(1);
                    if (countResult.IsError)
                    {
                        return new Result<TId>(countResult.ErrorCode, countResult.Message);
                    }
                    if (OnCreatingCondition(model))
                    {
                        // Without IsCopyData the model itself is inserted, so it must already be a
                        // TDataDb. If it is not, the cast on the next line throws and the catch
                        // turns that into code 3.
                        var data = IsCopyData ? CreateDbData(model) : (IBaseDbData)model;
                        if (Db.Insert((TDataDb)data) == 0)
                        {
                            return new Result<TId>(default(TId));
                        }
                        // The new Id is not read from the inserted object. It comes from the
                        // subclass's GetLastItem, so that method must return the row this insert
                        // just wrote.
                        var lastItem = GetLastItem();
                        if (lastItem == null)
                        {
                            return new Result<TId>(default(TId));
                        }
                        return new Result<TId>(lastItem.Id);
                    }
                    else
                    {
                        return new Result<TId>(default(TId));
                    }
                }                
            }
            catch (Exception ex)
            {
                return new Result<TId>(3, ex.ToString());
            }
        }

        /// <summary>
        /// Updates an existing row from a model. The row is loaded by Id first, and Set copies the
        /// model's values onto it. That means only records already in the table can be edited; an
        /// unknown Id gives code 7 and nothing is written.
        /// </summary>
        public Result<TId> Edit(T model)
        {
            try
            {
                if (model == null)
                {
                    return new Result<TId>(4, "Данные на запись в базу данных не корректны.");
                }
                else if (IsClosed())
                {
                    return new Result<TId>(5, GetDbClosedError());
                }
                else
                {
                    // Id is bound as a parameter. Only the table name, taken from the row type, is
                    // placed into the SQL text.
                    var data = Db.FindWithQuery<TDataDb>($"SELECT * FROM {typeof(TDataDb).Name} WHERE Id = ?", model.Id);
                    if (data == null)
                    {
                        return new Result<TId>(7, String.Format("Запись с идентификатором {0} в базе данных не найдена.", model.Id));
                    }
                    else
                    {
                        data.Set(model);
                        // InnerEdit returns data.Id when the update changes at least one row, and
                        // default(TId) when it changes none.
                        return InnerEdit(data);
                    }
                }                
            }
            catch (Exception ex)
            {
                return new Result<TId>(3, ex.Message);
            }
        }

        /// <summary>
        /// Updates many records with one SELECT and one UpdateAll. It returns the count that
        /// UpdateAll reports. A null or empty list gives code 4, and code 7 comes only when none of
        /// the Ids exist.
        /// </summary>
        public Result<int> Edit(IEnumerable<T> modelList)
        {
            try
            {
                if (modelList == null || !modelList.Any())
                {
                    return new Result<int>(4, "Данные на запись в базу данных не корректны.");
                }
                else if (IsClosed())
                {
                    return new Result<int>(5, GetDbClosedError());
                }
                else
                {
                    // Example: models with Ids 5 and 3 produce "WHERE Id = ? OR Id = ? ORDER BY
                    // Id" with arguments [5, 3]. This goes through the generic array overload of
                    // InnerGetAllBy.
                    var idArray = modelList.Select(it => it.Id).ToArray();
                    var dataList = InnerGetAllBy("Id", idArray, "OR").ToList();
                    if (!dataList.Any())
                    {
                        return new Result<int>(7, @"Запись с идентификатором {0} в базе данных не найдена.");
                    }
                    else
                    {
                        // Rows are sorted by Id and each row is paired with the model that has
                        // the same Id, so the order of modelList does not matter.
                        dataList.Sort((it1, it2) => it1.Id.CompareTo(it2.Id));
                        // Copied to an array so the lookup below does not enumerate modelList
                        // again on each pass.
                        var modelArray = modelList.ToArray();
                        // Runs over the rows that were found, so models with no matching row are
                        // skipped.
                        for (int i = 0; i < dataList.Count; i++)
                        {
                            // First cannot come up empty here, because every row was fetched by an
                            // Id taken from modelList. If two models share an Id, the first one in
                            // the list wins.
                            dataList[i].Set(modelArray.First(it => it.Id.Equals(dataList[i].Id)));
                        }
                        return InnerEdit(dataList);
                    }
                }               
            }
            catch (Exception ex)
            {
                return new Result<int>(3, ex.Message);
            }
        }

        /// <summary>
        /// Bulk insert is left to subclasses. Replace depends on it and passes its result straight
        /// back to the caller.
        /// </summary>
        public abstract Result<int> Create(IEnumerable<T> modelList);
        /// <summary>
        /// Not found gives code 7. A thrown exception gives DALError.DbReadError with the full
        /// exception text. The row is turned into a T by CreateItem.
        /// </summary>
        public virtual Result<T> Get(TId id)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<T>(5, GetDbClosedError());
                }
                else
                {
                    var data = Db.FindWithQuery<TDataDb>($"SELECT * FROM {typeof(TDataDb).Name} WHERE Id = ?", id);
                    if (data == null)
                    {
                        return new Result<T>(7, String.Format("Запись с идентификатором {0} в базе данных не найдена.", id));
                    }
                    else
                    {
                        return new Result<T>(CreateItem(data));
                    }
                }                             
            }
            catch (Exception ex)
            {
                return new Result<T>((int)DALError.DbReadError, ex.ToString());
            }            
        }

        public virtual Result<IEnumerable<T>> GetAll()
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IEnumerable<T>>(5, GetDbClosedError());
                }                
                // GetAllItems reads the whole table with no ORDER BY, so the row order is whatever
                // SQLite returns.
                return new Result<IEnumerable<T>>(GetAllItems());                              
            }
            catch (Exception ex)
            {
                return new Result<IEnumerable<T>>((int)DALError.DbReadError, ex.Message);
            }
            
        }

        /// <summary>
        /// Returns the number of deleted rows. An Id that does not exist gives 0, not the code 7
        /// that Get uses. Because TId is a struct, this call goes to the generic RemoveBy overload.
        /// </summary>
        public Result<int> Remove(TId id)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<int>(5, GetDbClosedError());
                }
                return new Result<int>(RemoveBy("Id", id));
            }
            catch (Exception ex)
            {
                return new Result<int>((int)DALError.DbRemoveError, ex.Message);
            }
        }

        public Result<int> RemoveAll()
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<int>(5, GetDbClosedError());
                }
                // DeleteAll returns the number of rows removed.
                return new Result<int>(Db.DeleteAll<TDataDb>());
            }
            catch (Exception ex)
            {
                return new Result<int>((int)DALError.DbRemoveError, ex.Message);
            }
        }

        public Result<int> Count()
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<int>(5, GetDbClosedError());
                }
                // COUNT(Id) counts only the rows whose Id is not null.
                var command = Db.CreateCommand($"SELECT COUNT(Id) FROM {typeof(TDataDb).Name}");
                return new Result<int>(command.ExecuteScalar<int>());
            }
            catch(Exception ex)
            {
                return new Result<int>((int)DALError.DbReadError, ex.Message);
            }
        }

        /// <summary>
        /// The base version always reports DbReadError. A subclass that supports marked records
        /// must override it.
        /// </summary>
        public virtual DALResult Count(bool marked)
        {
            return new DALResult(DALError.DbReadError, "Not Implemetation Count(bool marked)");
        }

        /// <summary>
        /// Empties the table and then bulk-inserts data, all inside one transaction when
        /// transaction is true. When it is false, the caller owns any open transaction: errors are
        /// returned without a rollback and nothing is committed here. Exceptions are reported as
        /// DbReadError, even when they come from deleting or inserting.
        /// </summary>
        public Result<int> Replace(IEnumerable<T> data, bool transaction = true)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<int>(5, GetDbClosedError());
                }
                if (transaction)
                {
                    Db.BeginTransaction();
                }
                // RemoveAll checks again whether the database is closed and catches its own
                // exceptions. Its failures therefore come back as a DbRemoveError result rather
                // than reaching the catch below.
                var resultRemove = RemoveAll();
                if (resultRemove.IsError)
                {
                    if (transaction)
                    {
                        Db.Rollback();
                    }
                    return resultRemove;
                }
                // An empty or null list just empties the table, and an own transaction is
                // committed before returning.
                if (data?.Any() != true)
                {
                    if (transaction)
                    {
                        Db.Commit();
                    }
                    return new Result<int>(resultRemove.Data);
                }
                
                // The returned count is whatever the subclass's bulk Create reports. The number of
                // rows deleted before it is dropped.
                var resultCreate = Create(data);
                if (resultCreate.IsError)
                {
                    if (transaction)
                    {
                        Db.Rollback();
                    }
                    return resultCreate;
                }
                if (transaction)
                {
                    Db.Commit();
                }
                return new Result<int>(resultCreate.Data);
            }
            catch (Exception ex)
            {
                if (transaction)
                {
                    Db.Rollback();
                }
                return new Result<int>((int)DALError.DbReadError, ex.Message);
            }

        }

        /// <summary>
        /// Starts a transaction on the shared connection that CommitTransaction or
        /// CancelTransaction must close. Its failures, like theirs, are returned as code 8.
        /// </summary>
        public Result<bool> BeginTransaction()
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<bool>(5, GetDbClosedError());
                }
                Db.BeginTransaction();
                return new Result<bool>(true);
            }
            catch (Exception ex)
            {
                return new Result<bool>(8, ex.Message);
            }
        }

        public Result<bool> CommitTransaction()
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<bool>(5, GetDbClosedError());
                }
                Db.Commit();
                return new Result<bool>(true);
            }
            catch (Exception ex)
            {
                // If the commit throws, the open transaction is rolled back so the connection is
                // not left inside it.
                Db.Rollback();
                return new Result<bool>(8, ex.Message);
            }
        }

        public Result<bool> CancelTransaction()
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<bool>(5, GetDbClosedError());
                }
                Db.Rollback();
                return new Result<bool>(true);
            }
            catch (Exception ex)
            {
                return new Result<bool>(8, ex.Message);
            }
        }

        public bool IsFlush { get; set; }

        public void Flush() { }

        /// <summary>
        /// Updates rows exactly as given, with no lookup and no Set. Each row must therefore carry
        /// the Id of an existing record, and any row whose Id is missing from the table is simply
        /// not counted in the result.
        /// </summary>
        public Result<int> Edit(IEnumerable<TDataDb> modelList)
        {
            try
            {
                if (modelList == null || !modelList.Any())
                {
                    return new Result<int>(4, "Данные на запись в базу данных не корректны.");
                }
                else if (IsClosed())
                {
                    return new Result<int>(5, GetDbClosedError());
                }
                else
                {
                    return InnerEdit(modelList);
                }                 
            }
            catch (Exception ex)
            {
                return new Result<int>(3, ex.Message);
            }
        }

        /// <summary>
        /// Like the other unimplemented virtual methods below, the base version only returns an
        /// error result until a subclass overrides it.
        /// </summary>
        public virtual Result<IEnumerable<T>> GetAllByMarked(bool delete)
        {
            return new Result<IEnumerable<T>>((int)DALError.DbReadError, "Not Implemetation GetAllByMarked(bool delete)");
        }

        public virtual Result<IEnumerable<T>> GetOldAll(long time)
        {
            return new Result<IEnumerable<T>>((int)DALError.DbReadError, "Not Implemetation GetOldAll(long time)");
        }

        public virtual DALResult RemoveOldAll(long time)
        {
            return new DALResult(DALError.DbRemoveError, "Not Implemetation RemoveOldAll(long time)");
        }

        /// <summary>
        /// Used only when IsCopyData is set, to build the row object that Create inserts.
        /// </summary>
        protected abstract IBaseDbData CreateDbData(T model);
        /// <summary>
        /// Create calls this right after a successful insert to learn the new record's Id.
        /// </summary>
        protected abstract TDataDb GetLastItem();
        /// <summary>
        /// The reverse of CreateDbData. CreateItem and ConvertData use it when IsCopyData is set.
        /// </summary>
        protected abstract T CreateData(TDataDb data);

        /// <summary>
        /// Receives the number of records about to be created. The default simply returns that
        /// number, so nothing is refused.
        /// </summary>
        protected virtual Result<int> OnCreating(int count)
        {
            return new Result<int>(count);
        }
        /// <summary>
        /// Returning false makes Create skip the insert and return default(TId) without an error.
        /// </summary>
        protected virtual bool OnCreatingCondition(T model)
        {
            return true;
        }

        
        /// <summary>
        /// Without IsCopyData the row object itself is returned as T. That works only when TDataDb
        /// is, or derives from, T; otherwise the cast throws.
        /// </summary>
        protected T CreateItem(TDataDb data)
        {
            if (IsCopyData)
            {
                return CreateData(data);
            }
            return (T)(object)data;
        }

        /// <summary>
        /// An empty input gives a new empty list. Without IsCopyData the same sequence is returned
        /// and cast to IEnumerable&lt;T&gt;, not copied.
        /// </summary>
        protected IEnumerable<T> ConvertData(IEnumerable<TDataDb> data)
        {
            if (!data.Any())
            {
                return new List<T>();
            }
            if (IsCopyData)
            {
                var dataList = new List<T>();
                foreach (var it in data)
                {
                    dataList.Add(CreateData(it));
                }
                return dataList;
            }
            return (IEnumerable<T>)(object)data;
        }

        protected Result<TId> InnerEdit(TDataDb data)
        {
            try
            {
                // Passing the type makes sqlite-net map the update with TDataDb's table, whatever
                // the object's runtime type is.
                var id = Db.Update(data, typeof(TDataDb)) <= 0 ? default(TId) : data.Id;
                return new Result<TId>(id);
            }
            catch (Exception ex)
            {
                return new Result<TId>(3, ex.Message);
            }
        }

        /// <summary>
        /// Catches its own exceptions as code 3, so callers receive a Result either way.
        /// </summary>
        protected Result<int> InnerEdit(IEnumerable<TDataDb> data)
        {
            try
            {
                return new Result<int>(Db.UpdateAll(data));
            }
            catch (Exception ex)
            {
                return new Result<int>(3, ex.Message);
            }
        }

        /// <summary>
        /// Only the value is bound as a parameter. The key is inserted as a column name, so it must
        /// be a valid column of the table. The first matching row is returned, or default(T) when
        /// no row matches.
        /// </summary>
        protected T GetBy(string key, string value)
        {
            var data = Db.FindWithQuery<TDataDb>($"SELECT * FROM {typeof(TDataDb).Name} WHERE {key} = ?", value);
            return data == null ? default(T) : CreateItem(data);
        }

        protected T GetBy<TValue>(string key, TValue value)
        {
            var data = Db.FindWithQuery<TDataDb>($"SELECT * FROM {typeof(TDataDb).Name} WHERE {key} = ?", value);
            return data == null ? default(T) : CreateItem(data);
        }

        protected IEnumerable<T> GetAllBy(string key, string value, bool asc = true, int limit = 0)
        {
            return ConvertData(InnerGetAllBy(key, value, asc, limit));
        }

        /// <summary>
        /// Example: key "Name", asc false and limit 10 build "SELECT * FROM &lt;type&gt; WHERE Name
        /// = ? ORDER BY Name DESC LIMIT 10". A limit of 0 or less adds no LIMIT.
        /// </summary>
        protected IEnumerable<TDataDb> InnerGetAllBy(string key, string value, bool asc = true, int limit = 0)
        {
            var str = $"SELECT * FROM {typeof(TDataDb).Name} WHERE {key} = ? ORDER BY {key}";
            if (!asc)
            {
                str += " DESC";
            }
            if (limit > 0)
            {
                str += String.Format(" LIMIT {0}", limit);
            }
            return Db.Query<TDataDb>(str, value);
        }

        protected IEnumerable<T> GetAllBy<TValue>(string key, TValue value, bool asc = true, int limit = 0)
            where TValue : struct, IConvertible
        {
            return ConvertData(InnerGetAllBy(key, value, asc, limit));
        }

        protected IEnumerable<TDataDb> InnerGetAllBy<TValue>(string key, TValue value, bool asc = true, int limit = 0)
            where TValue : struct, IConvertible
        {
            var str = $@"SELECT * FROM {typeof(TDataDb).Name} WHERE {key} = ? ORDER BY {key}";
            if (!asc)
            {
                str += " DESC";
            }
            if (limit > 0)
            {
                str += String.Format(" LIMIT {0}", limit);
            }
            return Db.Query<TDataDb>(str, value);
        }

        

        protected IEnumerable<T> GetAllBy(string[] keys, string[] values, string condition = "AND")
        {
            return ConvertData(InnerGetAllBy(keys, values, condition));
        }

        /// <summary>
        /// keys and values are paired by index, so values needs at least as many entries as keys.
        /// Example: keys [A, B] and values ["1", "2"] give "WHERE A = ? AND B = ?". An empty keys
        /// array returns the whole table. This overload adds no ordering and no limit.
        /// </summary>
        protected IEnumerable<TDataDb> InnerGetAllBy(string[] keys, string[] values, string condition = "AND")
        {
            if (!keys.Any())
            {
                return InnerGetAll();
            }
            var args = new List<object> { values[0] };
            var result = $"SELECT * FROM {typeof(TDataDb).Name} WHERE {keys[0]} = ?";
            for (int i = 1; i < keys.Length; i++)
            {
                args.Add(values[i]);
                result += $" {condition} {keys[i]} = ?";
            }
            return Db.Query<TDataDb>(result, args.ToArray());
        }

        protected IEnumerable<T> GetAllBy<TValue>(string[] keys, TValue[] values, string condition = "AND")
            where TValue : struct, IConvertible
        {
            return ConvertData(InnerGetAllBy(keys, values, condition));
        }

        protected IEnumerable<TDataDb> InnerGetAllBy<TValue>(string[] keys, TValue[] values, string condition = "AND")
            where TValue : struct, IConvertible
        {
            if (!keys.Any())
            {
                return InnerGetAll();
            }
            var args = new List<object> { values[0] };
            var result = $"SELECT * FROM {typeof(TDataDb).Name} WHERE {keys[0]} = ?";
            for (int i = 1; i < keys.Length; i++)
            {
                args.Add(values[i]);
                result += $" {condition} {keys[i]} = ?";
            }
            return Db.Query<TDataDb>(result, args.ToArray());
        }

        protected IEnumerable<T> GetAllBy(string key, string[] values, string condition = "AND", bool asc = true, int limit = 0)
        {
            return ConvertData(InnerGetAllBy(key, values, condition, asc, limit));
        }

        /// <summary>
        /// Compares one column against every value, joined by condition. For example, three values
        /// with "OR" give "Id = ? OR Id = ? OR Id = ?", followed by ORDER BY on that column. An
        /// empty values array returns the whole table.
        /// </summary>
        protected IEnumerable<TDataDb> InnerGetAllBy(string key, string[] values, string condition = "AND", bool asc = true, int limit = 0)
        {
            if (!values.Any())
            {
                return InnerGetAll();
            }
            var result = $"SELECT * FROM {typeof(TDataDb).Name} WHERE {key} = ?";
            for (int i = 1; i < values.Length; i++)
            {
                result += $" {condition} {key} = ?";
            }
            result += $" ORDER BY {key}";
            if (!asc)
            {
                result += " DESC";
            }
            if (limit > 0)
            {
                result += String.Format(" LIMIT {0}", limit);
            }
            return Db.Query<TDataDb>(result, values.Cast<object>().ToArray());
        }

        protected IEnumerable<T> GetAllBy<TValue>(string key, TValue[] values, string condition = "AND", bool asc = true, int limit = 0)
            where TValue : struct, IConvertible
        {
            return ConvertData(InnerGetAllBy(key, values, condition, asc, limit));
        }

        /// <summary>
        /// Same as the string version, but takes value-type values. The bulk Edit uses it with "OR"
        /// to load several rows by Id in one query.
        /// </summary>
        protected IEnumerable<TDataDb> InnerGetAllBy<TValue>(string key, TValue[] values, string condition = "AND", bool asc = true, int limit = 0)
            where TValue : struct, IConvertible
        {
            if (!values.Any())
            {
                return InnerGetAll();
            }
            var result = $"SELECT * FROM {typeof(TDataDb).Name} WHERE {key} = ?";
            for (int i = 1; i < values.Length; i++)
            {
                result += $" {condition} {key} = ?";
            }
            result += $" ORDER BY {key}";
            if (!asc)
            {
                result += " DESC";
            }
            if (limit > 0)
            {
                result += String.Format(" LIMIT {0}", limit);
            }
            return Db.Query<TDataDb>(result, values.Cast<object>().ToArray());
        }

        protected IEnumerable<T> GetAllItems()
        {
            return ConvertData(InnerGetAll());
        }

        /// <summary>
        /// Shared by the empty-filter cases above, and by GetAllItems.
        /// </summary>
        protected IEnumerable<TDataDb> InnerGetAll()
        {
            return Db.Query<TDataDb>($"SELECT * FROM {typeof(TDataDb).Name}");
        }

        /// <summary>
        /// Returns the number of rows deleted. The key goes into the SQL text as a column name.
        /// </summary>
        protected int RemoveBy(string key, string value)
        {
            return Db.Execute($"DELETE FROM {typeof(TDataDb).Name} WHERE {key} = ?", value);
        }

        protected int RemoveBy<TValue>(string key, TValue value)
             where TValue : struct, IConvertible
        {
            return Db.Execute($"DELETE FROM {typeof(TDataDb).Name} WHERE {key} = ?", value);
        }

        /// <summary>
        /// Has no guard for empty input, unlike the lookups. An empty keys array throws
        /// IndexOutOfRangeException instead of deleting anything.
        /// </summary>
        protected int RemoveBy(string[] keys, string[] values, string condition = "AND")
        {
            var args = new List<object> { values[0] };
            var result = $"DELETE FROM {typeof(TDataDb).Name} WHERE {keys[0]} = ?";
            for (int i = 1; i < keys.Length; i++)
            {
                args.Add(values[i]);
                result += $" {condition} {keys[i]} = ?";
            }
            return Db.Execute(result, args.ToArray());
        }

        /// <summary>
        /// Builds one placeholder per value and trims the trailing comma. For example, two values
        /// give "key IN (?,?)". At least one value must be passed.
        /// </summary>
        protected int RemoveAllBy(string key, string[] values)
        {
            var result = $"DELETE FROM {typeof(TDataDb).Name} WHERE {key} IN (";
            for (int i = 0; i < values.Length; i++)
            {
                result += "?,";
            }
            result = result.Remove(result.Length - 1);
            result += ")";
            return Db.Execute(result, values.Cast<object>().ToArray());
        }

        /// <summary>
        /// Counts rows whose key column equals value. The value is bound as a parameter and the key
        /// is pasted in as a column name.
        /// </summary>
        protected int InnerCountBy<TValue>(string key, TValue value, int limit = 0)
            where TValue : struct, IConvertible
        {
            var str = $"SELECT COUNT(Id) FROM {typeof(TDataDb).Name} WHERE {key} = ?";
            if (limit > 0)
            {
                str += String.Format(" LIMIT {0}", limit);
            }
            var command = Db.CreateCommand(str, value);
            return command.ExecuteScalar<int>();
        }

        /// <summary>
        /// One column compared against several values, as in InnerGetAllBy. values must not be
        /// empty, because values[0] is read before the loop.
        /// </summary>
        protected int InnerCountBy<TValue>(string key, TValue[] values, string condition = "AND", int limit = 0)
            where TValue : struct, IConvertible
        {
            var args = new List<object> { values[0] };
            var result = $"SELECT COUNT(Id) FROM {typeof(TDataDb).Name} WHERE {key} = ?";
            for (int i = 1; i < values.Length; i++)
            {
                args.Add(values[i]);
                result += $" {condition} {key} = ?";
            }
            if (limit > 0)
            {
                result += string.Format(" LIMIT {0}", limit);
            }
            var command = Db.CreateCommand(result, args.ToArray());
            return command.ExecuteScalar<int>();
        }

        /// <summary>
        /// An empty keys array counts the whole table. Otherwise keys and values are paired by
        /// index, as in InnerGetAllBy.
        /// </summary>
        protected int InnerCountBy<TValue>(string[] keys, TValue[] values, string condition = "AND", int limit = 0)
            where TValue : struct, IConvertible
        {
            if (!keys.Any())
            {
                var command1 = Db.CreateCommand($"SELECT COUNT(Id) FROM {typeof(TDataDb).Name}");
                return command1.ExecuteScalar<int>();
            }
            var args = new List<object> { values[0] };
            var result = $"SELECT COUNT(Id) FROM {typeof(TDataDb).Name} WHERE {keys[0]} = ?";
            for (int i = 1; i < keys.Length; i++)
            {
                args.Add(values[i]);
                result += $" {condition} {keys[i]} = ?";
            }
            if (limit > 0)
            {
                result += string.Format(" LIMIT {0}", limit);
            }
            var command = Db.CreateCommand(result, args.ToArray());
            return command.ExecuteScalar<int>();
        }
    }
}
