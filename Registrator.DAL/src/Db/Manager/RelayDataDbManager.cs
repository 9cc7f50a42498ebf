/*
 * Stores relay state records through BaseDataDbManager, identified by the "RelayId" column.
 */
using Jalmenex.Base;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Db.Manager
{
    public sealed class RelayDataDbManager : BaseDataDbManager<RelayData, IRelayData>, IRelayDataDbManager
    {
        /// <summary>
        /// Both time configurations are passed as null, so this constructor offers no way to give
        /// relay data custom read or write time settings.
        /// </summary>
        public RelayDataDbManager(string path, bool isCopyData = false, bool isOpened = false)
            : base(path, isCopyData, isOpened, null, null)
        {
        }

        protected override IBaseDbData CreateDbData(IRelayData model)
        {
            return new RelayData(model);
        }

        protected override IRelayData CreateData(RelayData data)
        {
            return new RelayData(data);
        }

        protected override string GetDataIdName()
        {
            return "RelayId";
        }

        public DALResult MarkForDeletion(int id)
        {
            return new DALResult(DALError.DbWriteError, "Not Implemetation MarkForDeletion(int id)");
        }
    }
}
