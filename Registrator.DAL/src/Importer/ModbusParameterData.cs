/*
 * Describes how one Modbus parameter is read: read function, register address, format, precision,
 * multiplier, byte and register order, and an optional bitmask.
 */
namespace Registrator.DAL.Importer
{
    public class ModbusParameterData
    {
        public string Name { get; }
        public int ReadFunction { get; }
        public ushort RegisterAddress { get; }
        public string Format { get; }
        public int Precision { get; }
        public float Multiplier { get; }
        public bool LowByteFirst { get; }
        public bool LowRegisterFirst { get; }
        public bool BitmaskEnable { get; }
        public ushort BitmaskNumber { get; }

        /// <summary>
        /// Internal, so instances are created only within this assembly. The exactly argument
        /// becomes Precision and multiply becomes Multiplier.
        /// </summary>
        internal ModbusParameterData(string name, int readFunction, ushort registerAddress, string format, int exactly, float multiply, bool lowByteFirst, bool lowRegisterFirst, bool bitmaskEnable, ushort bitmaskNumber)
        {
            Name = name;
            ReadFunction = readFunction;
            RegisterAddress = registerAddress;
            Format = format;
            Precision = exactly;
            Multiplier = multiply;
            LowByteFirst = lowByteFirst;
            LowRegisterFirst = lowRegisterFirst;
            BitmaskEnable = bitmaskEnable;
            BitmaskNumber = bitmaskNumber;
        }
    }
}
