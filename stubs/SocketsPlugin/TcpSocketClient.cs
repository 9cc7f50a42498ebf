// Stands in for Sockets.Plugin's TcpSocketClient: a TCP client whose calls hand on to
// System.Net.Sockets.TcpClient; ReadStream and WriteStream are its network stream.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Sockets.Plugin
{
    public class TcpSocketClient : IDisposable
    {
        private readonly TcpClient _client = new TcpClient();
        private NetworkStream _stream;

        public Stream ReadStream => _stream;

        public Stream WriteStream => _stream;

        public async Task ConnectAsync(string address, int port, bool secure = false, CancellationToken cancellationToken = default)
        {
            if (secure)
            {
                throw new NotSupportedException("Secure connections are not part of this stand-in.");
            }

            await _client.ConnectAsync(address, port, cancellationToken);
            _stream = _client.GetStream();
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
