// Stands in for NModbus4's Modbus.Device.ModbusSerialMaster: a Modbus RTU (address, PDU, CRC-16)
// master over a stream.
using Modbus.IO;

namespace Modbus.Device
{
    public class ModbusSerialMaster : ModbusMaster
    {
        private ModbusSerialMaster(ModbusTransport transport)
            : base(transport)
        {
        }

        public static ModbusSerialMaster CreateRtu(IStreamResource streamResource)
        {
            return new ModbusSerialMaster(new ModbusRtuTransport(streamResource));
        }
    }
}
