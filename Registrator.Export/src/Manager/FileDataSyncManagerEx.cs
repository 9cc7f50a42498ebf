/*
 * Supplies the Android file operations that the inherited sync manager calls: existence, length,
 * modification-time comparison, copy and delete, each through Java.IO.File. Each override works on
 * its own paths and keeps no state between calls. Copying retries on IOException and streams the
 * data through a buffer.
 */
using Android.Util;
using Java.IO;
using Jalmenex.Base;
using Jalmenex.Base.Extensions;
using Registrator.DAL.Db;
using Registrator.DAL.Sync;
using System;
using Environment = Android.OS.Environment;
using FileDataSyncManager = Registrator.DAL.Sync.FileDataSyncManager;

namespace Registrator.Export.Manager
{
    class FileDataSyncManagerEx: FileDataSyncManager
    {
        /// <summary>
        /// The file type defaults to FileType.all, and the second base argument is always true.
        /// </summary>
        public FileDataSyncManagerEx(FileType fileType = FileType.all) : base(fileType, true)
        {
        }

        protected override long PlatformFileLength(string path)
        {
            File file = new File(path);
            if (!file.Exists())
                return -1;

            // A missing file gives -1, which keeps it distinct from an empty file of length 0.
            return file.Length();
        }

        protected override bool PlatformFileExist(string path)
        {
            using (File file = new File(path))
                return file.Exists();
        }

        /// <summary>
        /// True only when from was modified strictly earlier than to, so equal times give false.
        /// Java reports 0 for a missing file, so a missing source counts as older than an existing
        /// target.
        /// </summary>
        protected override bool IsPlatformOldFile(string @from, string to)
        {
            using (File fileFrom = new File(from))
            {
                using (File fileTo = new File(to))
                    return fileFrom.LastModified() < fileTo.LastModified();
            }
        }

        /// <summary>
        /// Makes up to 5 attempts, 250 ms apart. Only IOException is retried, and the fifth failure
        /// is wrapped in FileDataSyncException.
        /// </summary>
        protected override void PlatformFileCopy(string @from, string to)
        {
            // Counts attempts. If attempts 1 to 4 fail, 250 ms is slept after each, about 1 s in
            // total, before the fifth failure throws.
            var i = 0;
            var ret = false;
            while (!ret)
            {
                i++;
                try
                {
                    using (File fileFrom = new File(from))
                    {
                        using (File fileTo = new File(to))
                            CopyFileUsingStream(fileFrom, fileTo);
                    }

                    // Set only after the copy has finished without an exception, which ends the
                    // loop.
                    ret = true;
                }
                catch (global::Java.IO.IOException e)
                {
                    if (i >= 5)
                    {
                        throw new FileDataSyncException(e.Message, e);
                    }

                    System.Threading.Thread.Sleep(250);
                }
            }
        }

        /// <summary>
        /// Returns 1 only when the file existed and was deleted, otherwise 0.
        /// </summary>
        protected override int PlatformDeleteFile(string fileName)
        {
            File file = new File(fileName);
            if (file.Exists())
            {
                // A failed delete also returns 0, the same as a missing file.
                if (!file.Delete())
                    return 0;

                return 1;
            }

            return 0;
        }

        private void CopyFileUsingStream(File source, File dest)
        {
            InputStream inputStream = null;
            OutputStream outputStream = null;
            try
            {
                inputStream = new FileInputStream(source);
                // Without append, the target is truncated, so a retry overwrites a partial copy
                // left by an earlier attempt.
                outputStream = new FileOutputStream(dest);
                // The buffer holds 1,024,000 bytes and is allocated again on each call and each
                // attempt.
                byte[] buffer = new byte[1024000];
                int length;
                // Read returns -1 at end of stream, which ends the loop.
                while ((length = inputStream.Read(buffer)) > 0)
                {
                    outputStream.Write(buffer, 0, length);
                }
            }
            finally
            {
                inputStream?.Close();
                outputStream?.Close();
            }
        }
    }
}
