// Stand-in for Mono.Android's Android.OS (Android is the host and is not on this machine): Bundle, StatFs
// reading the host's file system for a folder, PowerManager recording the reboots asked for.
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }

    /// <summary>Space of the file system that holds the path (the host's statfs); a missing path throws as on a device.</summary>
    public class StatFs : Java.Lang.Object
    {
        private readonly System.IO.DriveInfo drive;

        public StatFs(string path)
        {
            if (string.IsNullOrEmpty(path) || !System.IO.Directory.Exists(path))
            {
                throw new Java.Lang.IllegalArgumentException("Invalid path: " + path);
            }

            drive = new System.IO.DriveInfo(path);
        }

        public long TotalBytes => drive.TotalSize;

        public long AvailableBytes => drive.AvailableFreeSpace;
    }

    /// <summary>Reboots asked for are recorded in <see cref="RebootRequests"/> (the reason, possibly null).</summary>
    public sealed class PowerManager : Java.Lang.Object
    {
        private static readonly List<string> rebootRequests = new List<string>();

        internal PowerManager()
        {
        }

        public static IReadOnlyList<string> RebootRequests
        {
            get
            {
                lock (rebootRequests)
                {
                    return rebootRequests.ToArray();
                }
            }
        }

        public void Reboot(string reason)
        {
            lock (rebootRequests)
            {
                rebootRequests.Add(reason);
            }
        }
    }

    /// <summary>Named only in an alias of the project's code; none of its members is called.</summary>
    public static class Environment
    {
    }
}
