// Stands in for NModbus4's Modbus.Device.ModbusIpMaster: a Modbus TCP (MBAP) master over a stream.
using Modbus.IO;

namespace Modbus.Device
{
    public class ModbusIpMaster : ModbusMaster
    {
        private ModbusIpMaster(ModbusTransport transport)
            : base(transport)
        {
        }

        public static ModbusIpMaster CreateIp(IStreamResource streamResource)
        {
            return new ModbusIpMaster(new ModbusIpTransport(streamResource));
        }
    }
}
