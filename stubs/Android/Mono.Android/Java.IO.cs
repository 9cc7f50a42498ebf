// Stand-in for Mono.Android's Java.IO (Android is the host and is not on this machine): File and the
// file streams hand on to System.IO; System.IO failures come out as Java.IO.IOException as in Java.
using System;

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }

        public IOException(string message, System.Exception cause) : base(message, cause)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message, System.Exception cause) : base(message, cause)
        {
        }
    }

    public class File : Java.Lang.Object
    {
        private readonly string path;

        public File(string pathname)
        {
            path = pathname ?? throw new ArgumentNullException(nameof(pathname));
        }

        public string Path => path;

        public string AbsolutePath => System.IO.Path.GetFullPath(path);

        public bool Exists() => System.IO.File.Exists(path) || System.IO.Directory.Exists(path);

        public bool IsDirectory => System.IO.Directory.Exists(path);

        /// <summary>Length in bytes; 0 for a missing file, as in Java.</summary>
        public long Length() => System.IO.File.Exists(path) ? new System.IO.FileInfo(path).Length : 0L;

        /// <summary>Milliseconds since 1970 (UTC); 0 for a missing file, as in Java.</summary>
        public long LastModified()
        {
            if (!Exists())
            {
                return 0L;
            }

            return new DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(path)).ToUnixTimeMilliseconds();
        }

        public bool Delete()
        {
            try
            {
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                    return true;
                }

                if (System.IO.Directory.Exists(path) && System.IO.Directory.GetFileSystemEntries(path).Length == 0)
                {
                    System.IO.Directory.Delete(path);
                    return true;
                }
            }
            catch (System.IO.IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }

            return false;
        }

        public override string ToString() => path;
    }

    public abstract class InputStream : Java.Lang.Object
    {
        /// <summary>Reads up to b.Length bytes; -1 at the end of the stream, as in Java.</summary>
        public abstract int Read(byte[] b);

        public abstract void Close();
    }

    public abstract class OutputStream : Java.Lang.Object
    {
        public abstract void Write(byte[] b, int off, int len);

        public abstract void Close();
    }

    public class FileInputStream : InputStream
    {
        private readonly System.IO.FileStream stream;

        public FileInputStream(File file)
        {
            try
            {
                stream = new System.IO.FileStream(file.Path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                throw new FileNotFoundException($"{file.Path}: {e.Message}", e);
            }
        }

        public override int Read(byte[] b)
        {
            try
            {
                var read = stream.Read(b, 0, b.Length);
                return read == 0 && b.Length > 0 ? -1 : read;
            }
            catch (System.IO.IOException e)
            {
                throw new IOException(e.Message, e);
            }
        }

        public override void Close() => stream.Dispose();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                stream.Dispose();
            }
        }
    }

    public class FileOutputStream : OutputStream
    {
        private readonly System.IO.FileStream stream;

        public FileOutputStream(File file) : this(file, false)
        {
        }

        public FileOutputStream(File file, bool append)
        {
            try
            {
                stream = new System.IO.FileStream(file.Path, append ? System.IO.FileMode.Append : System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read);
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                throw new FileNotFoundException($"{file.Path}: {e.Message}", e);
            }
        }

        public override void Write(byte[] b, int off, int len)
        {
            try
            {
                stream.Write(b, off, len);
            }
            catch (System.IO.IOException e)
            {
                throw new IOException(e.Message, e);
            }
        }

        public override void Close()
        {
            try
            {
                stream.Dispose();
            }
            catch (System.IO.IOException e)
            {
                throw new IOException(e.Message, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                stream.Dispose();
            }
        }
    }
}
