// Stands in for the Android OS running the app on the panel: starts it (AndroidDevice) and keeps it
// running until Ctrl+C (or SIGTERM) or for --seconds, e.g.
//   AndroidHost --data ./run [--usb ABCD-1234] [--serial-port 5021] [--seconds 60]
using System;
using System.Globalization;
using System.Threading;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = null, usb = null;
            int serialPort = 0, seconds = 0;
            try
            {
                for (var i = 0; i < args.Length; i += 2)
                {
                    var value = i + 1 < args.Length ? args[i + 1] : throw new FormatException($"{args[i]} needs a value");
                    switch (args[i])
                    {
                        case "--data": data = value; break;
                        case "--usb": usb = value; break;
                        case "--serial-port": serialPort = int.Parse(value, CultureInfo.InvariantCulture); break;
                        case "--seconds": seconds = int.Parse(value, CultureInfo.InvariantCulture); break;
                        default: throw new FormatException($"unknown option {args[i]}");
                    }
                }

                if (data == null)
                {
                    throw new FormatException("--data is required");
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                Console.Error.WriteLine($"AndroidHost: {e.Message}");
                Console.Error.WriteLine("usage: AndroidHost --data DIR [--usb UUID] [--serial-port N] [--seconds N]");
                return 2;
            }

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            using var term = System.Runtime.InteropServices.PosixSignalRegistration.Create(System.Runtime.InteropServices.PosixSignal.SIGTERM, c =>
            {
                c.Cancel = true;
                stop.Set();
            });

            Console.WriteLine($"AndroidHost: data folder {System.IO.Path.GetFullPath(data)}");
            // Stopping here only disposes the device, which restores XDG_DOCUMENTS_DIR, unplugs
            // the stick and ends the log. The activity never gets the pause and stop calls Android
            // makes when an app leaves the screen.
            using (AndroidDevice.Start(data, usb, serialPort, Console.Out))
            {
                if (seconds > 0)
                {
                    stop.Wait(TimeSpan.FromSeconds(seconds));
                }
                else
                {
                    stop.Wait();
                }
            }

            Console.WriteLine("AndroidHost: stopped");
            return 0;
        }
    }
}
