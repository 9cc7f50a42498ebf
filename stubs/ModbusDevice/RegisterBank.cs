// Stands in for the register memory of a measuring or relay module: the holding and input
// registers that exist on the device; any other address is unknown to it.
using System.Collections.Concurrent;

namespace ModbusDevice
{
    public class RegisterBank
    {
        public ConcurrentDictionary<ushort, ushort> Holding { get; } = new ConcurrentDictionary<ushort, ushort>();

        public ConcurrentDictionary<ushort, ushort> Input { get; } = new ConcurrentDictionary<ushort, ushort>();
    }
}
