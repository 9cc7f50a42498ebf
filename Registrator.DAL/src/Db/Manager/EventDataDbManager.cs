/*
 * Stores event records through BaseDataDbManager, keyed by the "EventType" column, and exposes the
 * base GetAll lookups under GetAllByType names. It adds no query logic of its own; each
 * GetAllByType overload forwards directly to the matching base GetAll overload.
 */
using System.Collections.Generic;
using Jalmenex.Base;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Db.Manager
{
    public sealed class EventDataDbManager : BaseDataDbManager<EventData, IEventData>, IEventDataDbManager
    {
        public EventDataDbManager(string path, bool isCopyData = false, bool isOpened = false, IDataTimeConf writeDataTimeConf = null, IDataTimeConf readDataTimeConf = null)
            : base(path, isCopyData, isOpened, writeDataTimeConf, readDataTimeConf)
        {
        }

        protected override IBaseDbData CreateDbData(IEventData model)
        {
            return new EventData(model);
        }

        protected override IEventData CreateData(EventData data)
        {
            return new EventData(data);
        }

        /// <summary>
        /// This is the column the base treats as the record id, so the id given to GetAllByType is
        /// matched against EventType.
        /// </summary>
        protected override string GetDataIdName()
        {
            return "EventType";
        }

        public Result<IEnumerable<IEventData>> GetAllByType(int id)
        {
            return GetAll(id);
        }

        /// <summary>
        /// startTime and endTime are tick values, passed to the base unchanged.
        /// </summary>
        public Result<IEnumerable<IEventData>> GetAllByType(int id, long startTime, long endTime)
        {
            return GetAll(id, startTime, endTime);
        }

        /// <summary>
        /// Queries several event types in one call. The result is a dictionary keyed by int,
        /// exactly as the base builds it.
        /// </summary>
        public Result<IDictionary<int, IEnumerable<IEventData>>> GetAllByType(int[] ids, long startTime, long endTime)
        {
            return GetAll(ids, startTime, endTime);
        }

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
    }
}
