/*
 * Extends IFileDataSyncManager with a Task-returning sync driven by an ISdDataSyncConf.
 */
using Registrator.DAL.Exporter;
using System.Threading.Tasks;

namespace Registrator.DAL.Sync
{
    public interface IFileSyncManager : IFileDataSyncManager
    {
        Task<DALResult> Async(ISdDataSyncConf conf, string to);
    }
}
