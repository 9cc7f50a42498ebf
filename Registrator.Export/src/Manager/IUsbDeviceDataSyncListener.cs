/*
 * Adds sync start and finish callbacks to the SD data sync listener.
 */
using Registrator.DAL.Sync;

namespace Registrator.Export.Manager
{
    public interface IUsbDeviceDataSyncListener : ISdDataSyncListener
    {
        void OnSyncStart();
        /// <summary>
        /// Receives the sync outcome as a DALResult.
        /// </summary>
        void OnSyncFinished(DAL.DALResult result);
    }
}
