// Stands in for the maker's update server: a small HTTP/1.1 file server on 127.0.0.1 serving
// one folder, as DALMELIO.Updater's HttpUpdater reads it: GET {url}/update_info.json (200 with the
// JSON, read with Content-Length), then GET {url}/{apk url} for each listed file (200 with the
// bytes and their Content-Length, which the updater uses for progress; it checks the MD5 itself).
// A missing file is 404, a path outside the folder 404, a method other than GET/HEAD 405,
// a malformed request 400. The updater sends no Range header, so every answer is the whole file.
// Each connection carries one request (Connection: close). The folder is read at each request,
// so files may be written or changed while the server runs. Each request is printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UpdateServer
{
    public class Server : IDisposable
    {
        private const int MaxHeaderBytes = 16 * 1024;
        private static readonly TimeSpan ReadTimeout = TimeSpan.FromSeconds(15);

        private readonly object _sync = new object();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private readonly List<Task> _tasks = new List<Task>();
        private TcpListener _listener;
        private volatile bool _running;

        /// <param name="folder">Folder served as the server's root (update_info.json and the files it lists).</param>
        /// <param name="port">TCP port on 127.0.0.1; 0 picks a free one (read Port after Start).</param>
        public Server(string folder, int port = 0)
        {
            Folder = Path.GetFullPath(folder);
            Port = port;
        }

        public string Folder { get; }

        public int Port { get; private set; }

        /// <summary>The address to put in the app's server list (and in update_info.json's server_url).</summary>
        public string Url => $"http://127.0.0.1:{Port}";

        public void Start()
        {
            _running = true;
            _listener = new TcpListener(IPAddress.Loopback, Port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            lock (_sync)
            {
                _tasks.Add(Task.Run(AcceptLoop));
            }
        }

        public void Stop()
        {
            if (!_running)
            {
                return;
            }

            _running = false;
            _listener?.Stop();
            Task[] tasks;
            lock (_sync)
            {
                foreach (var client in _clients)
                {
                    client.Dispose();
                }

                _clients.Clear();
                tasks = _tasks.ToArray();
            }

            Task.WaitAll(tasks, TimeSpan.FromSeconds(5));
        }

        public void Dispose()
        {
            Stop();
        }

        private void AcceptLoop()
        {
            while (_running)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception) when (!_running)
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }

                lock (_sync)
                {
                    _tasks.RemoveAll(t => t.IsCompleted);
                    _clients.Add(client);
                    _tasks.Add(Task.Run(() =>
                    {
                        try
                        {
                            Serve(client);
                        }
                        catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
                        {
                        }
                        finally
                        {
                            client.Dispose();
                            lock (_sync)
                            {
                                _clients.Remove(client);
                            }
                        }
                    }));
                }
            }
        }

        private void Serve(TcpClient client)
        {
            client.ReceiveTimeout = (int)ReadTimeout.TotalMilliseconds;
            var stream = client.GetStream();
            var head = ReadHead(stream);
            if (head == null)
            {
                return;
            }

            var lines = head.Split("\r\n");
            var parts = lines[0].Split(' ');
            if (parts.Length != 3 || !parts[2].StartsWith("HTTP/1.", StringComparison.Ordinal))
            {
                Answer(stream, 400, "Bad Request", lines[0], null, false);
                return;
            }

            var method = parts[0];
            var target = parts[1];
            if (method != "GET" && method != "HEAD")
            {
                Answer(stream, 405, "Method Not Allowed", $"{method} {target}", null, false, "Allow: GET, HEAD");
                return;
            }

            var path = MapPath(target);
            if (path == null || !File.Exists(path))
            {
                Answer(stream, 404, "Not Found", $"{method} {target}", null, method == "HEAD");
                return;
            }

            Answer(stream, 200, "OK", $"{method} {target}", path, method == "HEAD");
        }

        /// <summary>Reads the request line and headers up to the blank line; null if the client closed first.</summary>
        private static string ReadHead(NetworkStream stream)
        {
            var bytes = new List<byte>();
            while (bytes.Count < MaxHeaderBytes)
            {
                var b = stream.ReadByte();
                if (b < 0)
                {
                    return null;
                }

                bytes.Add((byte)b);
                var n = bytes.Count;
                if (n >= 4 && bytes[n - 4] == '\r' && bytes[n - 3] == '\n' && bytes[n - 2] == '\r' && bytes[n - 1] == '\n')
                {
                    return Encoding.ASCII.GetString(bytes.ToArray(), 0, n - 4);
                }
            }

            throw new IOException("request head too long");
        }

        /// <summary>The file under Folder that the request target names, or null if it leaves the folder.</summary>
        private string MapPath(string target)
        {
            var query = target.IndexOfAny(new[] { '?', '#' });
            if (query >= 0)
            {
                target = target.Substring(0, query);
            }

            if (!target.StartsWith("/", StringComparison.Ordinal))
            {
                return null;
            }

            var relative = Uri.UnescapeDataString(target).TrimStart('/');
            var root = Folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(Path.Combine(root, relative));
            return full.StartsWith(root, StringComparison.Ordinal) ? full : null;
        }

        private static void Answer(NetworkStream stream, int status, string reason, string request, string path, bool headOnly, string extraHeader = null)
        {
            FileStream file = null;
            try
            {
                long length;
                string type;
                if (path != null)
                {
                    file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    length = file.Length;
                    type = ContentType(path);
                }
                else
                {
                    length = 0;
                    type = "text/plain; charset=utf-8";
                }

                var head = new StringBuilder()
                    .Append($"HTTP/1.1 {status} {reason}\r\n")
                    .Append($"Date: {DateTime.UtcNow:R}\r\n")
                    .Append($"Content-Type: {type}\r\n")
                    .Append($"Content-Length: {length}\r\n")
                    .Append(extraHeader != null ? extraHeader + "\r\n" : "")
                    .Append("Connection: close\r\n\r\n");
                var bytes = Encoding.ASCII.GetBytes(head.ToString());
                stream.Write(bytes, 0, bytes.Length);
                if (file != null && !headOnly)
                {
                    file.CopyTo(stream);
                }

                stream.Flush();
                Console.WriteLine($"UpdateServer: {request} -> {status}" + (path != null ? $" ({length} bytes)" : ""));
            }
            finally
            {
                file?.Dispose();
            }
        }

        private static string ContentType(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".json": return "application/json; charset=utf-8";
                case ".apk": return "application/vnd.android.package-archive";
                default: return "application/octet-stream";
            }
        }
    }
}
