/*
 * Adapts a TcpSocketClient to the Modbus IStreamResource interface. Reads, writes, timeouts and
 * disposal are all passed to the client's read and write streams.
 */
using Modbus.IO;
using Sockets.Plugin;
using System;

namespace Registrator.Core.Communication
{
    public class TcpSocketClientWrapper : IStreamResource
    {
        private TcpSocketClient _client;

        public TcpSocketClientWrapper(TcpSocketClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Int32.MaxValue stands for "no timeout".
        /// </summary>
        public int InfiniteTimeout { get { return Int32.MaxValue; } }

        public int ReadTimeout
        {
            get
            {
                return _client.ReadStream.ReadTimeout;
            }
            set
            {
                _client.ReadStream.ReadTimeout = value;
            }
        }

        public int WriteTimeout
        {
            get
            {
                return _client.ReadStream.WriteTimeout;
            }
            set
            {
                _client.WriteStream.WriteTimeout = value;
            }
        }

        public void DiscardInBuffer()
        {
            _client.ReadStream.Flush();
        }

        /// <summary>
        /// Disposing the wrapper disposes the wrapped client, so the client must not be used
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            _client.Dispose();
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            // Prints the current read timeout to the console on every read.
            Console.WriteLine(_client.ReadStream.ReadTimeout);
            // Returns the number of bytes the stream delivered, which may be fewer than count.
            return _client.ReadStream.Read(buffer, offset, count);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            Console.WriteLine(_client.WriteStream.ReadTimeout);
            _client.WriteStream.Write(buffer, offset, count);
        }
    }
}
