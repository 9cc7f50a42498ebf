/*
 * Checks a relay rule end to end. A channel on one Modbus slave is compared against a fixed
 * threshold, and the result is written to a parameter of a second slave built from the shipped
 * "relay" template. The test waits for the output register to go off, on and off again as the
 * input changes. It also checks that the neighbouring register keeps its preset value and that the
 * reading reports the relay as on.
 */
using System;
using System.Linq;
using ModbusDevice;
using Registrator.Core;
using Registrator.Core.Models;
using Registrator.Core.Models.RelayManagment;
using Xunit;
using DataType = Registrator.Core.Common.DataType;

namespace Registrator.Tests.Core
{
    [Collection("Core registrator")]
    public class RelayTests : IDisposable
    {
        private readonly CoreRig rig = new CoreRig();
        private readonly Slave input = new Slave();
        private readonly Slave relayModule = new Slave();

        public void Dispose()
        {
            rig.Dispose();
            input.Dispose();
            relayModule.Dispose();
        }

        [Fact]
        public void A_relay_rule_writes_its_output_to_the_relay_module_when_the_condition_changes()
        {
            input.Bank.Holding[0] = 10;
            input.Start();
            // Both output registers start at 7, so a written 0 is distinguishable from the initial
            // value.
            relayModule.Bank.Holding[0] = 7;
            relayModule.Bank.Holding[1] = 7;
            relayModule.Start();

            var inputId = rig.AddTcpModule("Датчик", input.Port, DeviceFilter.Input, "user", CoreRig.Holding("t", 0, DataType.Uint16));
            var channelId = rig.AddChannel(1, inputId, "t");

            var outputId = rig.AddTcpModuleFromTemplate("Реле", relayModule.Port, DeviceFilter.Output, "relay");

            // The rule is "more than 50" against a fixed value, so input 10 gives off, 80 gives on
            // and 20 gives off again.
            var added = rig.Relays.AddRelay(new AddRelayForm
            {
                ChannelId = channelId,
                DeviceId = outputId,
                ParameterCode = "out1",
                Expression = new Expression(Compare.More, RangeSource.StaticValue, 50, false),
            });
            Assert.False(added.IsError, added.Message);
            rig.Start();

            // The first write happens once polling starts, and register 1 keeping 7 shows the rule
            // writes only register 0.
            CoreRig.WaitUntil(() => relayModule.Bank.Holding[0] == 0, "the relay output written off");
            Assert.Equal(7, relayModule.Bank.Holding[1]);

            input.Bank.Holding[0] = 80;
            CoreRig.WaitUntil(() => relayModule.Bank.Holding[0] == 1, "the relay output written on");
            // The same cycle's channel list must report a single relay, and it must be on.
            rig.WaitReading(c => c.Single().RelaysState.SequenceEqual(new[] { RelayState.On }));

            input.Bank.Holding[0] = 20;
            CoreRig.WaitUntil(() => relayModule.Bank.Holding[0] == 0, "the relay output written off again");
            Assert.Equal(7, relayModule.Bank.Holding[1]);
        }
    }
}
