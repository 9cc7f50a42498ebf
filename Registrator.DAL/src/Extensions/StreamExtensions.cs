/*
 * Copies the rest of a stream into a new memory stream, which is returned rewound so that the
 * caller reads the copied bytes from the start.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace Registrator.DAL.Extensions
{
    /// <summary>
    /// Предоставляет методы-расширения для потоков.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Читает данные из потока.
        /// </summary>
        public static MemoryStream ReadItem(this Stream stream, ZipEntry zipEntry)
        {
            byte[] data = new byte[4096];

            var bytesStreams = new MemoryStream();
            StreamUtils.Copy(stream, bytesStreams, data);
            // Without this seek the stream would sit at its end after the copy and read as empty.
            bytesStreams.Seek(0, SeekOrigin.Begin);
            return bytesStreams;
        }
    }
}
