using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using ModbusDevice;
using Registrator.Core;
using Registrator.Core.Communication;
using Registrator.Core.Models;
using Registrator.Core.Models.Managment;
using Registrator.Core.Settings;
using Registrator.Core.Templates;
using Registrator.Tests.Start;
using Xunit;
using DataType = Registrator.Core.Common.DataType;

namespace Registrator.Tests.Jobs.Measuring
{
    /// <summary>
    /// For the job tests that need a measuring module and a channel (trends, alarms...): the module stand-in on a
    /// port the app accepts, and a module with a channel set up through the started app's own services (the
    /// facades the module and channel screens call).
    /// </summary>
    public static class MeasuringSetup
    {
        private static readonly Random Random = new Random();

        /// <summary>A name no other test uses (the app's names take up to 32 characters).</summary>
        public static string UniqueName(string prefix) => prefix + " " + Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>
        /// The module stand-in (stubs/ModbusDevice) started on a free port the app's module screen accepts
        /// (its port rule takes 1..10000), serving the given holding registers.
        /// </summary>
        public static Slave StartModule(params (ushort Address, ushort Value)[] holding)
        {
            for (var attempt = 0; ; attempt++)
            {
                var slave = new Slave(Random.Next(2000, 10001));
                foreach (var (address, value) in holding)
                {
                    slave.Bank.Holding[address] = value;
                }

                try
                {
                    slave.Start();
                    return slave;
                }
                catch (SocketException) when (attempt < 50)
                {
                    slave.Dispose();
                }
            }
        }

        /// <summary>The app polls its modules once a second (the registrator setting, not saved), not every 10 s.</summary>
        public static void PollEverySecond(AppFixture app) => app.IoC.Resolve<ISettingsFacade>().SetRequestPeriod(1, false);

        /// <summary>A holding register parameter (function 3, high byte and high register first).</summary>
        public static ModbusParameter Holding(string code, ushort address, DataType type = DataType.Uint16, int precision = 0, double multiplier = 1)
            => new ModbusParameter(code, address, new Dictionary<string, string> { { "ru-RU", code } }, type,
                ModbusReadFunction.ReadHoldingRegisters, ModbusWriteFunction.None,
                MiscUtil.Conversion.Endianness.BigEndian, MiscUtil.Conversion.Endianness.BigEndian, false, 0, precision, multiplier);

        /// <summary>
        /// An input module over Modbus TCP at the stand-in (127.0.0.1 and its port), on a copy of the `user` template
        /// holding the parameters, as the input module screen adds one; returns its id.
        /// </summary>
        public static int AddModule(AppFixture app, Slave module, string name, params ModbusParameter[] parameters)
        {
            var templates = app.IoC.Resolve<ITemplateManagmentFacade>();
            var code = templates.CreateTempUserTemplate("user");
            foreach (var parameter in parameters)
            {
                var added = templates.AddParameter(code.FullCode, parameter);
                Assert.False(added.IsError, added.Message);
            }

            return AddTcpDevice(app, module, name, code, DeviceFilter.Input);
        }

        /// <summary>The module over Modbus TCP at the stand-in on the temporary template, as the module screens save one; returns its id.</summary>
        private static int AddTcpDevice(AppFixture app, Slave module, string name, Registrator.Core.Templates.TemplateCode code, DeviceFilter filter)
        {
            var device = app.IoC.Resolve<IManagmentFacade>().AddDevice(new AddDeviceForm
            {
                Name = name,
                Protocol = Protocol.ModbusTCP,
                Address = 1,
                TcpAddress = "127.0.0.1",
                TcpPort = (uint)module.Port,
                ReadTimeout = 1000,
                WriteTimeout = 1000,
                TemplateCode = code,
            }, filter);
            Assert.False(device.IsError, device.Message);
            app.IoC.Resolve<ITemplateManagmentFacade>().ResetTempUserTemplate();
            return device.Data;
        }

        /// <summary>
        /// A relay output module over Modbus TCP at the stand-in, on a copy of the `relay` template with its first
        /// <paramref name="outputs"/> outputs (output N is holding register N-1), as the output module screen adds
        /// one; returns its id.
        /// </summary>
        public static int AddRelayModule(AppFixture app, Slave module, string name, int outputs = 4)
        {
            var templates = app.IoC.Resolve<ITemplateManagmentFacade>();
            var relay = templates.LoadTemplate("relay");
            Assert.False(relay.IsError, relay.Message);
            var code = templates.CreateTempUserTemplate("relay");
            if (outputs > 0)
            {
                var added = templates.AddParameters(code.FullCode, relay.Data.Parameters.OrderBy(p => p.Address).Take(outputs).ToList());
                Assert.False(added.IsError, added.Message);
            }

            return AddTcpDevice(app, module, name, code, DeviceFilter.Output);
        }

        /// <summary>
        /// A channel on a parameter of the module, on the first free tile number (1..32) with the first free colour,
        /// recorded, with the limits given (a limit is on when it has a value), as the channel screen adds one.
        /// </summary>
        public static Channel AddChannel(AppFixture app, int deviceId, string parameterCode, string name,
            double? alarmMin = null, double? warningMin = null, double? warningMax = null, double? alarmMax = null)
        {
            var managment = app.IoC.Resolve<IManagmentFacade>();
            var number = managment.GetEmptyNumbers().Data.First(n => n >= 1 && n <= 32);
            var colour = managment.GetEmptyColorsForChannels().First(c => c.Value).Key;
            var added = managment.AddChannel(managment.InitAddChannel(), new AddChannelForm(name, deviceId, number, parameterCode, true,
                colour, "", alarmMin ?? 0, alarmMax ?? 0, warningMin ?? 0, warningMax ?? 0,
                alarmMin.HasValue, alarmMax.HasValue, warningMin.HasValue, warningMax.HasValue));
            Assert.False(added.IsError, added.Message);
            return managment.GetChannel(added.Data).Data;
        }

        /// <summary>Deletes the modules (input or output) whose names start with the prefix, with their channels: what a test that failed half-way left.</summary>
        public static void RemoveModules(AppFixture app, string namePrefix)
        {
            foreach (var filter in new[] { DeviceFilter.Input, DeviceFilter.Output })
            {
                var devices = app.IoC.Resolve<IManagmentFacade>().GetDevices(filter);
                foreach (var device in devices.IsError ? new Registrator.Core.Models.LowLevelModels.DeviceConfig[0] : devices.Data.Where(d => d.Name.StartsWith(namePrefix)).ToArray())
                {
                    RemoveModule(app, device.Id);
                }
            }
        }

        /// <summary>Deletes the module and the channels on it, as the module screen does (polling stopped meanwhile).</summary>
        public static void RemoveModule(AppFixture app, int deviceId)
        {
            var managment = app.IoC.Resolve<IManagmentFacade>();
            managment.StopUpdate().Wait(AppFixture.Timeout);
            try
            {
                var used = managment.CheckDeviceIsUsed(deviceId);
                foreach (var channel in used.IsError ? new int[0] : used.Data.ToArray())
                {
                    managment.DeleteChannel(channel);
                }

                managment.DeleteDevice(deviceId);
            }
            finally
            {
                managment.StartUpdate(app.IoC.Resolve<ISettingsFacade>());
            }
        }
    }
}
