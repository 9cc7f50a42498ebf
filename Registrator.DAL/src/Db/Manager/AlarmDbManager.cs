/*
 * Wraps a generic base data manager for alarm records, exposing one add method plus typed lookups
 * and removals by a single field or a list of ids. Each lookup and removal first checks IsClosed
 * and returns a DbIsClosed error result instead of touching the store. Otherwise it calls the base
 * GetAllBy or RemoveBy/RemoveAllBy with the column name taken from nameof on IAlarmData. Any
 * exception is caught and returned as a result carrying a DbReadError or DbRemoveError code and
 * the exception message, so callers check the returned result rather than catching. The protected
 * overrides tell the base class how to convert between the interface and the concrete AlarmData.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Jalmenex.Base;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Db.Manager
{
    /// <summary>
    ///  Менеджер работы с базой данных AlarmData 
    /// </summary>
    public sealed class AlarmDbManager : BaseDataDbManager<AlarmData, IAlarmData>, IAlarmDbManager
    {

        /// <summary>
        /// When either time configuration is null, it defaults to a 3650-day span from
        /// DataTimeConf.CreateByDay. The write and read defaults are applied separately, so passing
        /// only one keeps the default for the other.
        /// </summary>
        public AlarmDbManager(string path, bool isCopyData = false, bool isOpened = false,
                                    IDataTimeConf writeDataTimeConf = null,
                                    IDataTimeConf readDataTimeConf = null)
                                    : base(path, isCopyData, isOpened, writeDataTimeConf ?? DataTimeConf.CreateByDay(3650), readDataTimeConf ?? DataTimeConf.CreateByDay(3650)) { }



        /// <summary>
        /// Packs the arguments into a new AlarmData and returns the base Create result as is. The
        /// defaults describe an active, unread alarm with readDateTime 0.
        /// </summary>
        public Result<long> Add(long dateTime, string key, string message, byte channelNumber, int eventType, int eventCategory, bool isActive = true, bool isReaded = false, long readDateTime = 0)
        {
            return Create(new AlarmData(dateTime, key, message, channelNumber, eventType, eventCategory, isActive, isReaded, readDateTime));
        }

        /// <summary>
        /// The filter key is the property name "Tag" via nameof. The IsClosed check sits inside the
        /// try, so an exception it throws also becomes a DbReadError result.
        /// </summary>
        public Result<IEnumerable<IAlarmData>> GetByTag(string tag)
        {
            try
            {
                if (IsClosed()) return new Result<IEnumerable<IAlarmData>>((int)DALError.DbIsClosed, "База данных закрыта.");
                return new Result<IEnumerable<IAlarmData>>(GetAllBy(nameof(IAlarmData.Tag), tag));
            }
            catch (Exception e)
            {
                // Only the exception message is kept in the result, and nothing is rethrown.
                return new Result<IEnumerable<IAlarmData>>((int)DALError.DbReadError, e.Message);
            }
        }

        /// <summary>
        /// Follows the same closed-check-then-call pattern as the lookups, but failures map to
        /// DbRemoveError and the base RemoveBy result is wrapped in a DALResult.
        /// </summary>
        public DALResult RemoveAllByTag(string tag)
        {
            try
            {
                if (IsClosed()) return new DALResult(DALError.DbIsClosed, "База данных закрыта.");
                return new DALResult(RemoveBy(nameof(IAlarmData.Tag), tag));
            }
            catch (Exception e)
            {
                return new DALResult(DALError.DbRemoveError, e.Message);
            }
        }

        /// <summary>
        /// The byte channel number is passed directly as the filter value for the ChannelNumber
        /// column.
        /// </summary>
        public Result<IEnumerable<IAlarmData>> GetByChannelNumber(byte channelNumber)
        {
            try
            {
                if (IsClosed()) return new Result<IEnumerable<IAlarmData>>((int)DALError.DbIsClosed, "База данных закрыта.");
                return new Result<IEnumerable<IAlarmData>>(GetAllBy(nameof(IAlarmData.ChannelNumber), channelNumber));
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<IAlarmData>>((int)DALError.DbReadError, e.Message);
            }
        }

        /// <summary>
        /// Filters on the EventType column by an exact int value.
        /// </summary>
        public Result<IEnumerable<IAlarmData>> GetByEventType(int eventType)
        {
            try
            {
                if (IsClosed()) return new Result<IEnumerable<IAlarmData>>((int)DALError.DbIsClosed, "База данных закрыта.");
                return new Result<IEnumerable<IAlarmData>>(GetAllBy(nameof(IAlarmData.EventType), eventType));
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<IAlarmData>>((int)DALError.DbReadError, e.Message);
            }
        }

        /// <summary>
        /// Filters on the EventCategory column by an exact int value.
        /// </summary>
        public Result<IEnumerable<IAlarmData>> GetByEventCategory(int eventCategory)
        {
            try
            {
                if (IsClosed()) return new Result<IEnumerable<IAlarmData>>((int)DALError.DbIsClosed, "База данных закрыта.");
                return new Result<IEnumerable<IAlarmData>>(GetAllBy(nameof(IAlarmData.EventCategory), eventCategory));
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<IAlarmData>>((int)DALError.DbReadError, e.Message);
            }
        }

        /// <summary>
        /// Filters on the IsActive column, so true and false split the records into active and
        /// inactive ones.
        /// </summary>
        public Result<IEnumerable<IAlarmData>> GetByActive(bool isActive)
        {
            try
            {
                if (IsClosed()) return new Result<IEnumerable<IAlarmData>>((int)DALError.DbIsClosed, "База данных закрыта.");
                return new Result<IEnumerable<IAlarmData>>(GetAllBy(nameof(IAlarmData.IsActive), isActive));
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<IAlarmData>>((int)DALError.DbReadError, e.Message);
            }
        }

        /// <summary>
        /// Filters on the IsReaded column, so false gives the unread alarms.
        /// </summary>
        public Result<IEnumerable<IAlarmData>> GetByReading(bool isReaded)
        {
            try
            {
                if (IsClosed()) return new Result<IEnumerable<IAlarmData>>((int)DALError.DbIsClosed, "База данных закрыта.");
                return new Result<IEnumerable<IAlarmData>>(GetAllBy(nameof(IAlarmData.IsReaded), isReaded));
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<IAlarmData>>((int)DALError.DbReadError, e.Message);
            }
        }

        /// <summary>
        /// Unlike the single-value lookups, this passes the whole ids array together with "OR" as
        /// the third argument to GetAllBy.
        /// </summary>
        public Result<IEnumerable<IAlarmData>> Get(long[] ids)
        {
            try
            {
                if (IsClosed()) return new Result<IEnumerable<IAlarmData>>((int)DALError.DbIsClosed, "База данных закрыта.");
                return new Result<IEnumerable<IAlarmData>>(GetAllBy(nameof(IAlarmData.Id), ids, "OR"));
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<IAlarmData>>((int)DALError.DbReadError, e.Message);
            }
        }

        /// <summary>
        /// Each id is converted to a string, and the lower-case Id name is used as the column. A
        /// null ids makes Select throw inside the try, which is returned as DbRemoveError.
        /// </summary>
        public DALResult Remove(IEnumerable<long> ids)
        {
            try
            {
                if (IsClosed()) return new DALResult(DALError.DbIsClosed, "База данных закрыта.");
                return new DALResult(RemoveAllBy(nameof(IAlarmData.Id).ToLower(), ids.Select(x => x.ToString()).ToArray()));
            }
            catch (Exception e)
            {
                return new DALResult(DALError.DbRemoveError, e.Message);
            }
        }


        #region Работа с IActualDbManager

        public DALResult MarkForDeletion(int id)
        {
            return new DALResult(DALError.DbWriteError, "Not Implemetation MarkForDeletion(int id)");
        }

        public Result<IEnumerable<IChannelData>> GetAllForDeletion()
        {
            return new Result<IEnumerable<IChannelData>>((int)DALError.DbReadError, "Not Implemetation GetAllForDeletion(int id)");
        }

        public Result<IEnumerable<IChannelData>> GetOldAllForDeletion(long time)
        {
            return new Result<IEnumerable<IChannelData>>((int)DALError.DbReadError, "Not Implemetation GetAllForDeletion(long time)");
        }

        #endregion



        /// <summary>
        /// Turns an interface instance into a storable record through the AlarmData copy
        /// constructor.
        /// </summary>
        protected override IBaseDbData CreateDbData(IAlarmData model) => new AlarmData(model);

        /// <summary>
        /// The cast to IAlarmData selects the interface constructor, so callers get a new AlarmData
        /// rather than the stored instance.
        /// </summary>
        protected override IAlarmData CreateData(AlarmData data) => new AlarmData((IAlarmData)data);

        /// <summary>
        /// Returns the Id property name to the base class as the identifier name.
        /// </summary>
        protected override string GetDataIdName() => nameof(IAlarmData.Id);
    }
}
