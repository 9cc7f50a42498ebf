/*
 * Stores channel measurement rows through BaseDataDbManager, using "ChannelId" as the column that
 * groups rows by channel, and adds a bulk delete of one channel's rows. Both time configurations
 * are forwarded as given, including nulls.
 */
using System;
using System.Collections.Generic;
using Jalmenex.Base;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Db.Manager
{
    public sealed class DataDbManager : BaseDataDbManager<ChannelData, IChannelData>, IDataDbManager
    {
        public DataDbManager(string path, bool isCopyData = false, bool isOpened = false, IDataTimeConf writeDataTimeConf = null, IDataTimeConf readDataTimeConf = null)
            : base(path, isCopyData, isOpened, writeDataTimeConf, readDataTimeConf)
        {
        }

        protected override IBaseDbData CreateDbData(IChannelData model)
        {
            return new ChannelData(model);
        }

        protected override IChannelData CreateData(ChannelData data)
        {
            return new ChannelData(data);
        }

        protected override string GetDataIdName()
        {
            return "ChannelId";
        }

        /// <summary>
        /// Deletes every row whose ChannelId equals id. The column name comes from GetDataIdName,
        /// so it is defined in one place. A closed database gives DbIsClosed, and any exception
        /// becomes DbRemoveError with the exception message. On success, the result wraps
        /// RemoveBy's return value.
        /// </summary>
        public Result<int> RemoveAllByChannel(long id)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<int>((int)DALError.DbIsClosed, GetDbClosedError());
                }

                return new Result<int>(RemoveBy(GetDataIdName(), id));
            }
            catch (Exception e)
            {
                return new Result<int>((int)DALError.DbRemoveError, e.Message);
            }
        }

        public DALResult MarkForDeletion(int id)
        {
            return new DALResult(DALError.DbWriteError, "Not Implemetation MarkForDeletion(int id)");
        }

        public Result<IEnumerable<IChannelData>> GetAllByMarked()
        {
            return new Result<IEnumerable<IChannelData>>((int)DALError.DbReadError, "Not Implemetation GetAllForDeletion(int id)");
        }
    }
}
