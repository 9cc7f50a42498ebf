/*
 * Selects Modbus over TCP or over a serial RTU link.
 */
namespace Registrator.Core.Models {
    public enum Protocol {
        ModbusTCP,
        ModbusRTU
    }
}
