/*
 * Drives the core's Modbus TCP polling against an in-process slave. The first test sets registers,
 * adds three channels and checks the displayed values, then checks a changed register and the
 * stored readings. The second test checks that a channel shows a connection error while the module
 * is stopped and recovers once a new slave answers on the same port. Each test gets its own
 * CoreRig and slave, which Dispose releases.
 */
using System;
using System.Linq;
using ModbusDevice;
using Registrator.Core;
using Registrator.Core.Communication;
using Xunit;
using DataType = Registrator.Core.Common.DataType;

namespace Registrator.Tests.Core
{
    /// <summary>
    /// Runs in the non-parallel collection because the rig uses Core's static channel cache.
    /// </summary>
    [Collection("Core registrator")]
    public class PollingTests : IDisposable
    {
        private readonly CoreRig rig = new CoreRig();
        private readonly Slave module = new Slave();

        public void Dispose()
        {
            // The rig is disposed first so polling stops before the slave goes away.
            rig.Dispose();
            module.Dispose();
        }

        /// <summary>
        /// Writes a float as two registers with the high word first, which matches the BigEndian
        /// order of CoreRig.Holding. 21.5f becomes 0x41AC at address and 0x0000 at address + 1.
        /// </summary>
        private static void SetFloat(Slave slave, ushort address, float value)
        {
            var bits = BitConverter.SingleToInt32Bits(value);
            slave.Bank.Holding[address] = (ushort)(bits >> 16);
            slave.Bank.Holding[(ushort)(address + 1)] = (ushort)bits;
        }

        [Fact]
        public void Channels_follow_the_module_registers_with_multiplier_and_precision_and_readings_are_stored()
        {
            // Registers 1 and 2 together hold 0xFFFFFFFE, which reads as Int32 -2.
            module.Bank.Holding[0] = 1234;
            module.Bank.Holding[1] = 0xFFFF;
            module.Bank.Holding[2] = 0xFFFE; // Int32 -2 (high word first)
            SetFloat(module, 3, 21.5f);
            module.Start();

            // Expected values: 1234 × 0.1 = 123.4 shown with one decimal; 21.5 × 2 = 43 shown with
            // two decimals as "43.00".
            var device = rig.AddTcpModule("Модуль", module.Port, DeviceFilter.Input, "user",
                CoreRig.Holding("u16", 0, DataType.Uint16, precision: 1, multiplier: 0.1),
                CoreRig.Holding("i32", 1, DataType.Int32),
                CoreRig.Holding("f32", 3, DataType.Float32, precision: 2, multiplier: 2));
            rig.AddChannel(1, device, "u16");
            rig.AddChannel(2, device, "i32");
            rig.AddChannel(3, device, "f32");
            rig.Start();

            // Waits for a cycle where all three channels read without error, skipping early cycles
            // that may still carry errors.
            var channels = rig.WaitReading(c => c.Count == 3 && c.All(x => x.ErrorCode == CommunicationErrors.None));
            Assert.Equal(new[] { "123.4", "-2", "43.00" }, channels.OrderBy(c => c.Number).Select(c => c.Value));

            // 500 × 0.1 gives "50.0" once a cycle reads the changed register.
            module.Bank.Holding[0] = 500;
            channels = rig.WaitReading(c => c.Any(x => x.Number == 1 && x.Value == "50.0"));
            Assert.Equal(50.0, channels.First(c => c.Number == 1).DValue, 6);

            // Queries the data store with 1 and a window of one minute either side of now, which
            // must include the first reading of 123.4.
            var stored = rig.DataDb.GetAll(1, DateTime.Now.AddMinutes(-1).Ticks, DateTime.Now.AddMinutes(1).Ticks);
            Assert.False(stored.IsError, stored.Message);
            Assert.Contains(stored.Data, d => d.ErrorCode == 0 && Math.Abs(d.Value - 123.4) < 1e-6);
        }

        [Fact]
        public void A_module_that_does_not_answer_gives_a_connection_error_that_goes_when_it_answers()
        {
            module.Bank.Holding[0] = 7;
            module.Start();
            // The port is kept so a new slave can take the same address after this one stops.
            var port = module.Port;
            var device = rig.AddTcpModule("Модуль", port, DeviceFilter.Input, "user", CoreRig.Holding("u16", 0, DataType.Uint16));
            rig.AddChannel(1, device, "u16");
            rig.Start();
            rig.WaitReading(c => c.Single().ErrorCode == CommunicationErrors.None && c.Single().Value == "7");

            // Once the module is stopped, polling must report a connection error for the single
            // channel.
            module.Stop();
            rig.WaitReading(c => c.Single().ErrorCode == CommunicationErrors.ConnectionError);

            // A fresh slave on the same port answers with 8; seeing that value with no error shows
            // the channel recovered. The using block disposes it.
            using (var again = new Slave(port))
            {
                again.Bank.Holding[0] = 8;
                again.Start();
                rig.WaitReading(c => c.Single().ErrorCode == CommunicationErrors.None && c.Single().Value == "8");
            }
        }
    }
}
