/*
 * Saves a relay value with an error code; the member is assembly-internal.
 */
using Jalmenex.Base;

namespace Registrator.Core {
    public interface IRelayDataSaver {
        internal Result<bool, int> AddDataToDb(int relay_id, bool value, int errorCode);
    }
}
