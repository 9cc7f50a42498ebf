// Stands in for NModbus4's Modbus.SlaveException: thrown when a slave answers with a Modbus
// exception reply (function code with bit 7 set and an exception code).
using System;

namespace Modbus
{
    public class SlaveException : Exception
    {
        internal SlaveException(byte slaveAddress, byte functionCode, byte exceptionCode)
            : base($"Modbus slave {slaveAddress} answered function {functionCode & 0x7F} with exception code {exceptionCode} ({Describe(exceptionCode)})")
        {
        }

        private static string Describe(byte code)
        {
            switch (code)
            {
                case 1: return "illegal function";
                case 2: return "illegal data address";
                case 3: return "illegal data value";
                case 4: return "slave device failure";
                case 5: return "acknowledge";
                case 6: return "slave device busy";
                default: return "unknown exception code";
            }
        }
    }
}
