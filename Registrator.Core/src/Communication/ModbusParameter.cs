using Jalmenex.Base;
using Jalmenex.Base.Extensions;
using Registrator.Core.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Registrator.Core.Communication
{
    public class ModbusParameter
    {
        public string Code { get; set; }

        public Dictionary<string, string> Name { get; set; }

        public ushort Address { get; set; }

        public DataType DataType { get; set; }

        public double Value { get; set; }

        public int Precision { get; set; }

        public double Multiplier { get; set; }

        /// <summary>
        /// The raw registers to decode; Convert needs them non-null and non-empty.
        /// </summary>
        public ushort[] Values { get; set; }

        public bool IsError { get; set; }

        public DateTime TimeStamp { get; set; }

        public string ErrorMessage { get; set; }

        public CommunicationErrors ErrorCode { get; set; }

        public ModbusReadFunction ReadFunction { get; set; }

        public ModbusWriteFunction WriteFunction { get; set; }

        public MiscUtil.Conversion.Endianness RegistersOrder { get; set; }

        public MiscUtil.Conversion.Endianness BytesOrder { get; set; }

        public bool BitmaskEnable { get; set; }

        public ushort BitmaskNumber { get; set; }

        /// <summary>
        /// Leaves every property at its default, so Name and Values are null and Multiplier is 0.
        /// </summary>
        [Obsolete("Скоро удалю публичный конструктор без аргумент")]
        public ModbusParameter()
        {

        }

        /// <summary>
        /// Sets only the configuration; Values, Value and the error and timestamp properties keep
        /// their defaults until assigned.
        /// </summary>
        public ModbusParameter(string code, ushort address,
            Dictionary<string, string> name,
            DataType dataType,
            ModbusReadFunction readFunction,
            ModbusWriteFunction writeFunction,
            MiscUtil.Conversion.Endianness registerOrder,
            MiscUtil.Conversion.Endianness bytesOrder,
            bool bitmask_enable,
            ushort bitmask_number,
            int precision,
            double multiplier)
        {
            Code = code;
            Address = address;
            Name = name;
            DataType = dataType;
            ReadFunction = readFunction;
            WriteFunction = writeFunction;
            RegistersOrder = registerOrder;
            BytesOrder = bytesOrder;
            BitmaskEnable = bitmask_enable;
            BitmaskNumber = bitmask_number;
            Precision = precision;
            Multiplier = multiplier;
        }

        public Result<object> Convert()
        {
            if (Values == null || Values?.Length == 0)
            {
                // Null and empty Values both produce error code 251 with the text "No data".
                return new Result<object>(251, "No data");
            }

            object value;

            switch (DataType)
            {
                case DataType.Uint8:
                    // Uint8 ignores BytesOrder and RegistersOrder, so it always yields the high
                    // byte of the first register.
                    value = ModbusDataConverter.ToByte(Values, MiscUtil.Conversion.Endianness.LittleEndian);
                    break;
                case DataType.Uint16:
                    value = ModbusDataConverter.ToUint16(Values, BytesOrder, RegistersOrder);
                    break;
                case DataType.Uint32:
                    value = ModbusDataConverter.ToUint32(Values, BytesOrder, RegistersOrder);
                    break;
                case DataType.Int16:
                    value = ModbusDataConverter.ToInt16(Values, BytesOrder, RegistersOrder);
                    break;
                case DataType.Int32:
                    value = ModbusDataConverter.ToInt32(Values, BytesOrder, RegistersOrder);
                    break;
                case DataType.Float32:
                    value = ModbusDataConverter.ToFloat(Values, BytesOrder, RegistersOrder);
                    break;
                case DataType.Double64:
                    value = ModbusDataConverter.ToDouble(Values, BytesOrder, RegistersOrder);
                    break;
                default:
                    // A DataType not covered here gives a boxed int 0 instead of an error.
                    value = 0;
                    break;
            }

            return new Result<object>(value);
        }

        public Result<double> ToDouble()
        {
            Result<object> res = Convert();

            if (res.IsError)
            {
                return new Result<double>(new Error(res.ErrorCode, res.Message));
            }

            try
            {
                // Accepts whatever boxed numeric type Convert produced, whether byte, ushort,
                // uint, short, int, float or double.
                double val = System.Convert.ToDouble(res.Data);

                if (BitmaskEnable)
                {
                    // The value is cast to uint and BitArray numbers bits from the least
                    // significant, so raw 5 (binary 101) with BitmaskNumber 2 returns 1.
                    // Multiplier is skipped here and Value is not updated. A BitmaskNumber of 32
                    // or more makes Get throw, which is reported as error 251.
                    byte[] bytes = BitConverter.GetBytes((uint)val);
                    BitArray bits = new BitArray(bytes);

                    double bitVal = System.Convert.ToInt32(bits.Get(BitmaskNumber));
                    return new Result<double>(bitVal);
                }
                else
                {
                    Value = val;
                    // Example: raw 1234 with Multiplier 0.1 stores Value = 1234 and returns 123.4.
                    // A Multiplier of 0 returns 0.
                    return new Result<double>(val * Multiplier);
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown inside the try block becomes error code 251 carrying the
                // exception text.
                return new Result<double>(new Error(251, ex.Message));
            }
        }

        /// <summary>
        /// This hides object.ToString rather than overriding it, so a call through an object
        /// reference gets the default text instead of this result.
        /// </summary>
        public Result<string> ToString()
        {
            Result<double> res = ToDouble();

            if (res.IsError)
            {
                return new Result<string>(new Error(res.ErrorCode, res.Message));
            }

            return new Result<string>(res.Data.ToPrecisionString(Precision));
        }

        [Obsolete]
        public Result<bool> BitMaskValue()
        {
            Result<object> modbusRes = Convert();
            if (modbusRes.IsError)
            {
                return new Result<bool>(new Error(modbusRes.ErrorCode, modbusRes.Message));
            }

            try
            {
                double res = System.Convert.ToDouble(modbusRes.Data);
                Value = res;
                byte[] resBytes = BitConverter.GetBytes((uint)(res * Multiplier));
                BitArray bits = new BitArray(resBytes);

                bool bitVal = bits.Get(BitmaskNumber);
                return new Result<bool>(bitVal);
            }
            catch (Exception ex)
            {
                return new Result<bool>(new Error(251, ex.Message));
            }
        }

        /// <summary>
        /// Despite its name, returns the number of 16-bit registers the type occupies: 1 for Uint8,
        /// Uint16 and Int16; 2 for 32-bit types; 4 for Double64; 0 for anything else.
        /// </summary>
        public static byte GetByteCounts(DataType dataType)
        {
            byte byteCount = 0;
            switch (dataType)
            {
                case DataType.Uint8:
                    byteCount = 1;
                    break;
                case DataType.Uint16:
                    byteCount = 1;
                    break;
                case DataType.Int16:
                    byteCount = 1;
                    break;
                case DataType.Uint32:
                    byteCount = 2;
                    break;
                case DataType.Int32:
                    byteCount = 2;
                    break;
                case DataType.Float32:
                    byteCount = 2;
                    break;
                case DataType.Double64:
                    byteCount = 4;
                    break;
                default:
                    break;
            }

            return byteCount;
        }
    }
}
