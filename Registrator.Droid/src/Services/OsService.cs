/*
 * Gives the app system-level control. It can run a shell command and wait for its exit code,
 * reboot through PowerManager, or shut down through the svc power command. It can also close the
 * app by finishing the task of each tracked activity and then exiting the process.
 */
using Android.App;
using Android.Content;
using Java.Interop;
using Java.Lang;
using MvvmCross;
using System;

namespace Registrator.Droid.Services
{
    public class OsService : Registrator.Core.Service.IOsService
    {
        Context _context;
        public OsService(Context context)
        {
            _context = context;
        }

        public int ExecuteShellCommand(string[] commands)
        {
            Runtime runtime = Runtime.GetRuntime();

            var process = runtime.Exec(commands);

            // Blocks the calling thread until the process ends, then returns its exit code.
            return process.WaitFor();
        }

        public void Reboot()
        {
            // A null reason requests a plain reboot.
            Reboot(null);
        }

        public void Reboot(string reason)
        {
            var manager = _context.GetSystemService(Context.PowerService).JavaCast<Android.OS.PowerManager>();

            manager.Reboot(reason);
        }

        public void KillApp()
        {
            // A failure finishing one activity is ignored, so the remaining activities are still
            // closed and the process exit still runs.
            foreach (Activity activity in Setup.ActivityList)
            {
                try
                {
                    if (activity != null) activity.FinishAffinity();
                }
                catch (System.Exception)
                {
                }
            }

            JavaSystem.Exit(0);
        }

        public void Shutdown()
        {
            ExecuteShellCommand(new string[] { "svc", "power", "shutdown" });
        }
    }
}
