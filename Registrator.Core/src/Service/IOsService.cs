/*
 * Shuts down or reboots the system, kills the app, and runs shell commands.
 */
namespace Registrator.Core.Service
{
    public interface IOsService
    {
        void Shutdown();
        void Reboot(string reason);
        void Reboot();

        void KillApp();

        int ExecuteShellCommand(string[] commands);
    }
}
