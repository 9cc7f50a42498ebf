/*
 * Keeps named integer values in the TriggerData table, addressed by their Key column rather than
 * by Id. The lookup, edit and removal by key each check whether the database is closed and turn
 * exceptions into DALError results. EditByKey is a read-modify-write: it fetches the row through
 * InnerGetByKey, changes Value, and saves it back through InnerEdit.
 */
using System;
using Jalmenex.Base;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Db.Manager
{
    public sealed class TriggerDbManager : SimpleDbManager<TriggerData, ITriggerData>, ITriggerDbManager
    {
        public TriggerDbManager(string path, bool isCopyData = false, bool isOpened = false)
            : base(path, isCopyData, isOpened)
        {
        }
        public Result<int> Add(string key, int value)
        {
            // Inserts a new key and value pair through the inherited Create.
            return Create(new TriggerData(key, value));
        }

        public Result<ITriggerData> GetByKey(string key)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<ITriggerData>((int)DALError.DbIsClosed, "База данных закрыта.");
                }

                // Unlike UsbDbManager.Get, there is no separate not-found check. The row found, or
                // null, goes straight to CreateItem.
                var result = InnerGetByKey(key);

                return new Result<ITriggerData>(CreateItem(result));
            }
            catch (Exception e)
            {
                return new Result<ITriggerData>((int)DALError.DbReadError, e.Message);
            }
        }

        public DALResult EditByKey(string key, int value)
        {
            try
            {
                if (IsClosed())
                {
                    return new DALResult(DALError.DbIsClosed, "База данных закрыта.");
                }

                // If no row has this key, item is null and the next line throws. The catch then
                // returns DbWriteError with that exception's message.
                var item = InnerGetByKey(key);

                item.Value = value;

                return DALResult.Convert(InnerEdit(item));
            }
            catch (Exception e)
            {
                return new DALResult(DALError.DbWriteError, e.Message);
            }
        }

        public DALResult RemoveByKey(string key)
        {
            try
            {
                if (IsClosed())
                {
                    return new DALResult(DALError.DbIsClosed, "База данных закрыта.");
                }

                // Deletes the rows whose Key equals key. The result wraps RemoveBy's return value.
                return new DALResult(RemoveBy("Key", key));
            }
            catch (Exception e)
            {
                return new DALResult(DALError.DbRemoveError, e.Message);
            }
        }

        protected override IBaseDbData CreateDbData(ITriggerData model)
        {
            return new TriggerData(model);
        }

        protected override ITriggerData CreateData(TriggerData data)
        {
            return new TriggerData(data);
        }

        private TriggerData InnerGetByKey(string key)
        {
            // Parameterized query on the Key column, on the table named after the TriggerData
            // class. It yields the first matching row.
            return Db.FindWithQuery<TriggerData>("SELECT * FROM " + typeof(TriggerData).Name + " WHERE Key = ?", key);
        }
        public DALResult MarkForDeletion(int id)
        {
            return new DALResult(DALError.DbWriteError, "Not Implemetation MarkForDeletion(int id)");
        }
    }
}
