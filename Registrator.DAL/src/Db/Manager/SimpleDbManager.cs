/*
 * Base for configuration tables whose rows carry an int Id. It seals bulk insertion and the
 * newest-row lookup, and leaves subclasses to supply CreateDbData and CreateData, the conversions
 * between their interface model and their stored row type. Before inserting, Create calls the
 * OnCreating hook with the row count, and an error from that hook stops the write.
 */
using System;
using System.Linq;
using Jalmenex.Base;
using Jalmenex.Base.Db;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Db.Manager
{
    public abstract class SimpleDbManager<TDataDb, T> : BaseDbManager<TDataDb, T, int> 
        where TDataDb : class, IBaseDbData<T, int>, new()
        where T : IBaseData<int>
    {
        /// <summary>
        /// isOpened defaults to true here, while every subclass shown passes its own default of
        /// false.
        /// </summary>
        public SimpleDbManager(string path, bool isCopyData = false, bool isOpened = true)
            : base(path, isCopyData, isOpened)
        {
        }
        public sealed override Result<int> Create(System.Collections.Generic.IEnumerable<T> modelList)
        {
            try
            {
                // Null or empty input is rejected as DbWriteIncorrectDataError before the database state is
                // checked.
                if (modelList == null || !modelList.Any())
                {
                    return new Result<int>((int)DALError.DbWriteIncorrectDataError, "Данные на запись в базу данных не корректны.");
                }

                if (IsClosed())
                {
                    return new Result<int>((int)DALError.DbIsClosed, GetDbClosedError());
                }

                // modelList is enumerated again here and in the steps below, so a lazy sequence is
                // run more than once.
                var bResult = OnCreating(modelList.Count());

                if (bResult.IsError)
                {
                    return bResult;
                }
                
                // With IsCopyData set, each model is converted through CreateDbData, so any
                // implementation of T is accepted.
                if (IsCopyData)
                {
                    var modelDbList = modelList.Select(CreateDbData);
                    return new Result<int>(Db.InsertAll(modelDbList, typeof(TDataDb)));
                }
                // Without copying, the check looks at the collection's own type, not at its items.
                // A List<TDataDb> passes, but a List<T> fails with DbWriteIncorrectDataError even
                // when every item is a TDataDb.
                if (!(modelList is System.Collections.Generic.IEnumerable<TDataDb> modelDb))
                {
                    return new Result<int>((int) DALError.DbWriteIncorrectDataError, "Данные на запись в базу данных не корректны.");
                }

                return new Result<int>(Db.InsertAll(modelDb, typeof(TDataDb)));
            }
            catch (Exception e)
            {
                return new Result<int>((int)DALError.DbWriteError, e.Message);
            }
        }

        protected sealed override TDataDb GetLastItem()
        {
            // Returns the row with the highest Id, taking the table name from the class name. When
            // the table is empty, FirstOrDefault makes the result null.
            return Db.Query<TDataDb>("SELECT * FROM " + typeof(TDataDb).Name + " ORDER BY Id DESC LIMIT 1")
                .FirstOrDefault();
        }
    }
}
