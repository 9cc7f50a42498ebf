/*
 * Records application lifecycle events: start, reboot and shutdown.
 */
namespace Registrator.Core.EventLog {
    public interface ISystemLog {
        void LogReboot();
        void LogShutDown();
        void LogStart();
    }
}
