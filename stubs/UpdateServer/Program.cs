// Stands in for the maker's update server: starts a Server from the command line, e.g.
//   UpdateServer --port 8085 --folder DIR
// DIR holds update_info.json and the files its "apks" list names (their "url", relative to DIR).
// The app finds the server through its server list file, <data folder>/jalmenex/update/server_list.json,
// a JSON array such as [{"url": "http://127.0.0.1:8085"}]. Runs until Ctrl+C or until terminated.
using System;
using System.Globalization;
using System.Threading;

namespace UpdateServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int? port = null;
            string folder = null;
            Server server;

            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string value = i + 1 < args.Length ? args[i + 1] : throw new FormatException($"{args[i]} needs a value");
                    switch (args[i])
                    {
                        case "--port": port = int.Parse(value, CultureInfo.InvariantCulture); break;
                        case "--folder": folder = value; break;
                        default: throw new FormatException($"unknown option {args[i]}");
                    }

                    i++;
                }

                if (port == null)
                {
                    throw new FormatException("--port is required");
                }

                if (folder == null)
                {
                    throw new FormatException("--folder is required");
                }

                if (!System.IO.Directory.Exists(folder))
                {
                    throw new FormatException($"folder {folder} does not exist");
                }

                server = new Server(folder, port.Value);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                Console.Error.WriteLine($"UpdateServer: {e.Message}");
                Console.Error.WriteLine("usage: UpdateServer --port N --folder DIR");
                return 2;
            }

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };

            server.Start();
            Console.WriteLine($"UpdateServer: serving {server.Folder} on {server.Url}");
            Console.WriteLine($"UpdateServer: server list entry for the app: [{{\"url\": \"{server.Url}\"}}]");

            stop.Wait();
            server.Stop();
            return 0;
        }
    }
}
