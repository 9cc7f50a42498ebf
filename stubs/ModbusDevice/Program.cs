// Stands in for the measuring and relay modules: starts a Slave from the command line, e.g.
//   ModbusDevice --port 5020 --holding 0=1234 --input 10=42 [--rtu-port 5021] [--unit 1]
// --holding/--input take ADDRESS=VALUE, several comma-separated or the option repeated; values
// are decimal or 0x hex. Runs until Ctrl+C or until terminated.
using System;
using System.Globalization;
using System.Threading;

namespace ModbusDevice
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int? port = null;
            int? rtuPort = null;
            byte unit = 0;
            Slave slave;
            var holding = new System.Collections.Generic.List<string>();
            var input = new System.Collections.Generic.List<string>();

            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string value = i + 1 < args.Length ? args[i + 1] : throw new FormatException($"{args[i]} needs a value");
                    switch (args[i])
                    {
                        case "--port": port = int.Parse(value, CultureInfo.InvariantCulture); break;
                        case "--rtu-port": rtuPort = int.Parse(value, CultureInfo.InvariantCulture); break;
                        case "--unit": unit = byte.Parse(value, CultureInfo.InvariantCulture); break;
                        case "--holding": holding.Add(value); break;
                        case "--input": input.Add(value); break;
                        default: throw new FormatException($"unknown option {args[i]}");
                    }

                    i++;
                }

                if (port == null)
                {
                    throw new FormatException("--port is required");
                }

                slave = new Slave(port.Value, rtuPort) { UnitId = unit };
                foreach (var list in holding)
                {
                    Fill(slave.Bank.Holding, list);
                }

                foreach (var list in input)
                {
                    Fill(slave.Bank.Input, list);
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                Console.Error.WriteLine($"ModbusDevice: {e.Message}");
                Console.Error.WriteLine("usage: ModbusDevice --port N [--rtu-port N] [--unit N] [--holding A=V[,A=V...]] [--input A=V[,A=V...]]");
                return 2;
            }

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };

            slave.Start();
            Console.WriteLine($"ModbusDevice: Modbus TCP on 127.0.0.1:{slave.Port}"
                + (slave.RtuPort.HasValue ? $", RTU on 127.0.0.1:{slave.RtuPort}" : "")
                + $", {slave.Bank.Holding.Count} holding and {slave.Bank.Input.Count} input register(s)");

            stop.Wait();
            slave.Stop();
            return 0;
        }

        private static void Fill(System.Collections.Concurrent.ConcurrentDictionary<ushort, ushort> registers, string list)
        {
            foreach (var pair in list.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=');
                if (parts.Length != 2)
                {
                    throw new FormatException($"expected ADDRESS=VALUE, got '{pair}'");
                }

                registers[ParseUInt16(parts[0])] = ParseUInt16(parts[1]);
            }
        }

        private static ushort ParseUInt16(string text)
        {
            text = text.Trim();
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? ushort.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : ushort.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
