/*
 * Stores relay configuration rows on top of SimpleDbManager, which provides Create and the
 * last-row lookup. This class supplies only the copy between IRelayConfData and the stored
 * RelayConfData row.
 */
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Db.Manager
{
    public sealed class RelayDbManager : SimpleDbManager<RelayConfData, IRelayConfData>, IRelayDbManager
    {
        public RelayDbManager(string path, bool isCopyData = false, bool isOpened = false) 
            : base(path, isCopyData, isOpened)
        {
        }
        protected override IBaseDbData CreateDbData(IRelayConfData model)
        {
            return new RelayConfData(model);
        }

        protected override IRelayConfData CreateData(RelayConfData data)
        {
            return new RelayConfData(data);
        }

        public DALResult MarkForDeletion(int id)
        {
            return new DALResult(DALError.DbWriteError, "Not Implemetation MarkForDeletion(int id)");
        }
    }
}
