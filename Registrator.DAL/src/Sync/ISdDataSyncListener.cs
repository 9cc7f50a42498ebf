/*
 * Callback pair for timer-driven syncs, called on start and with a DALResult.
 */
namespace Registrator.DAL.Sync
{
    public interface ISdDataSyncListener
    {
        void OnResultByTimer(DALResult result);
        void OnStartByTimer();
    }
}
