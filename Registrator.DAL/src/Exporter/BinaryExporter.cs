/*
 * Writes raw bytes to a new file or to a caller's stream and returns the byte count, or
 * BinaryWriteError with the exception message when writing fails.
 */
using Jalmenex.Base.Extensions;
using System;
using System.IO;

namespace Registrator.DAL.Exporter
{
    public class BinaryExporter: IBinaryExporter
    {
        public BinaryExporter()
        {
        }

        public DALResult Write(string path, byte[] bytes)
        {
            try
            {
                // File.Create truncates an existing file, and disposing the writer closes the file
                // before the count is returned.
                using (var writer = new BinaryWriter(File.Create(path)))
                {
                    writer.Write(bytes);
                    writer.Flush();
                }
                return new DALResult(bytes.Length);
            }
            catch (Exception ex)
            {
                return new DALResult(DALError.BinaryWriteError, ex.Message);
            }
        }

        public DALResult Write(string path, Stream stream)
        {
            try
            {
                // The whole stream is read into a byte array first and then written through the
                // path overload.
                var bytes = stream.ReadBytes();
                return Write(path, bytes);
            }
            catch (Exception ex)
            {
                return new DALResult(DALError.BinaryWriteError, ex.Message);
            }
        }

        public DALResult Write(Stream stream, byte[] bytes)
        {
            try
            {
                // Disposing the BinaryWriter also closes the caller's stream, so the stream cannot
                // be used after this call.
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(bytes);
                    writer.Flush();
                }
                return new DALResult(bytes.Length);
            }
            catch (Exception ex)
            {
                return new DALResult(DALError.BinaryWriteError, ex.Message);
            }
        }
    }
}
