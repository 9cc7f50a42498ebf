/*
 * Converts between arrays of Modbus 16-bit registers and typed values (byte, 16- and 32-bit
 * integers, float, double), given a byte order inside each register and an order of the registers.
 * Decoding runs ToByteArray and then a BitConverter read from index 0. Encoding runs
 * BitConverter.GetBytes and then ToUInt16Array. Both paths share BytesToUshorts, which swaps each
 * byte pair when the two orders are equal. BitConverter and Buffer.BlockCopy work in host byte
 * order, so the traced results below hold on a little-endian host.
 */
using MiscUtil.Conversion;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Registrator.Core.Common
{
    public static class ModbusDataConverter
    {
        /// <summary>
        /// Returned by GetConverter, which only FromInt16 calls.
        /// </summary>
        static LittleEndianBitConverter littleBitConverter = new LittleEndianBitConverter();
        static BigEndianBitConverter bigBitConverter = new BigEndianBitConverter();

        /// <summary>
        /// Unpacks with both orders little-endian, which swaps each pair. For {0x1234}: BlockCopy
        /// gives 34 12, the pair swap gives ushort 0x3412, and GetBytes gives 12 34. So
        /// LittleEndian returns 0x12 and BigEndian returns 0x34.
        /// </summary>
        public static byte ToByte(ushort[] values, Endianness endianness)
        {
            byte[] bytes = ToByteArray(values, Endianness.LittleEndian, Endianness.LittleEndian);

            if (endianness == Endianness.LittleEndian)
            {
                return bytes[0];
            }
            else //if BigEndian
            {
                return bytes[bytes.Length - 1];
            }
        }

        private static EndianBitConverter GetConverter(Endianness endianness)
        {
            if (endianness == Endianness.LittleEndian)
            {
                return littleBitConverter;
            }
            else
            {
                return bigBitConverter;
            }
        }
        /// <summary>
        /// BitConverter reads only the first bytes it needs, so extra registers are ignored; too
        /// few bytes throw ArgumentException.
        /// </summary>
        public static short ToInt16(ushort[] values, Endianness bytesOrder, Endianness regsOrder)
        {
            byte[] buffer = ToByteArray(values, bytesOrder, regsOrder);
            return BitConverter.ToInt16(buffer, 0);
        }

        public static int ToInt32(ushort[] values, Endianness bytesOrder, Endianness regsOrder)
        {
            byte[] buffer = ToByteArray(values, bytesOrder, regsOrder);
            return BitConverter.ToInt32(buffer, 0);
        }

        public static ushort ToUint16(ushort[] values,
            Endianness bytesOrder, Endianness regsOrder)
        {
            byte[] buffer = ToByteArray(values, bytesOrder, regsOrder);
            return BitConverter.ToUInt16(buffer, 0);
        }

        public static uint ToUint32(ushort[] values,
            Endianness bytesOrder, Endianness regsOrder)
        {
            byte[] buffer = ToByteArray(values, bytesOrder, regsOrder);
            return BitConverter.ToUInt32(buffer, 0);
        }

        public static float ToFloat(ushort[] values,
            Endianness bytesOrder, Endianness regsOrder)
        {
            byte[] buffer = ToByteArray(values, bytesOrder, regsOrder);
            return BitConverter.ToSingle(buffer, 0);
        }
        public static double ToDouble(ushort[] values,
            Endianness bytesOrder, Endianness regsOrder)
        {
            byte[] buffer = ToByteArray(values, bytesOrder, regsOrder);
            return BitConverter.ToDouble(buffer, 0);
        }

        /// <summary>
        /// Example for {0x1234, 0x5678} with both orders BigEndian: BlockCopy gives 34 12 78 56,
        /// the reverse gives 56 78 12 34, the pair swap gives 0x5678, 0x1234, and GetBytes gives 78
        /// 56 34 12. ToUint32 then reads 0x12345678. With both orders LittleEndian the same
        /// registers read as 0x78563412.
        /// </summary>
        public static byte[] ToByteArray(this ushort[] source,
            Endianness byteOrder = Endianness.LittleEndian,
            Endianness regsOrder = Endianness.LittleEndian)
        {
            //First get all bytes: bytes in registers are always BigEndian
            byte[] bytes = new byte[source.Length * 2];
            Buffer.BlockCopy(source, 0, bytes, 0, source.Length * 2);

            //Firstly change registers order
            if (regsOrder == Endianness.BigEndian)
            {
                // Reversing the whole array flips both the register order and the two bytes inside
                // every register. The pair swap in BytesToUshorts then decides the final byte
                // order.
                Array.Reverse(bytes);
            }

            //Then convert bytes according to byteOrder
            ushort[] ushorts = BytesToUshorts(bytes, byteOrder == regsOrder);
            List<byte> buffer = new List<byte>();

            for (int i = 0; i < ushorts.Length; i++)
            {
                byte[] b = BitConverter.GetBytes(ushorts[i]);
                buffer.AddRange(b);
            }

            return buffer.ToArray();
        }

        public static ushort FromByte(byte value)
        {
            return value;
        }

        /// <summary>
        /// Picks the converter opposite to bytesOrder, and ToUInt16 then reads in host order. For
        /// 0x1234, LittleEndian gives big-endian bytes 12 34 and so 0x3412; BigEndian gives 34 12
        /// and so 0x1234.
        /// </summary>
        public static ushort FromInt16(short value, Endianness bytesOrder, Endianness regsOrder)
        {
            EndianBitConverter converter = GetConverter(
                bytesOrder == Endianness.LittleEndian ? Endianness.BigEndian : Endianness.LittleEndian);
            byte[] buffer = converter.GetBytes(value);

            return BitConverter.ToUInt16(buffer, 0);
        }

        public static ushort[] FromInt32(int value, Endianness bytesOrder, Endianness regsOrder)
        {
            byte[] buffer = BitConverter.GetBytes(value);

            return buffer.ToUInt16Array(bytesOrder, regsOrder);
        }

        public static ushort[] FromUInt32(uint value,
            Endianness bytesOrder, Endianness regsOrder)
        {
            byte[] buffer = BitConverter.GetBytes(value);

            return buffer.ToUInt16Array(bytesOrder, regsOrder);
        }
        public static ushort[] FromFloat(float value,
            Endianness bytesOrder, Endianness regsOrder)
        {
            byte[] buffer = BitConverter.GetBytes(value);

            return buffer.ToUInt16Array(bytesOrder, regsOrder);
        }

        public static ushort[] FromDouble(double value,
            Endianness bytesOrder, Endianness regsOrder)
        {
            byte[] buffer = BitConverter.GetBytes(value);

            return buffer.ToUInt16Array(bytesOrder, regsOrder);
        }

        /// <summary>
        /// Example: FromUInt32(0x12345678, BigEndian, BigEndian). GetBytes gives 78 56 34 12, the
        /// reverse gives 12 34 56 78, and the pair swap yields {0x1234, 0x5678}. This mirrors the
        /// ToByteArray case.
        /// </summary>
        public static ushort[] ToUInt16Array(this byte[] source,
            Endianness byteOrder = Endianness.LittleEndian,
            Endianness regsOrder = Endianness.LittleEndian)
        {
            //First get all bytes: bytes in registers are always BigEndian
            byte[] bytes = new byte[source.Length];
            // The copy is needed because Array.Reverse works in place and would otherwise reorder
            // the caller's array.
            Array.Copy(source, 0, bytes, 0, source.Length);

            //Firstly change registers order
            if (regsOrder == Endianness.BigEndian)
            {
                Array.Reverse(bytes);
            }

            //Then convert bytes according to byteOrder
            return BytesToUshorts(bytes, byteOrder == regsOrder);

        }

        private static ushort[] BytesToUshorts(byte[] bytes, bool bytesWrap)
        {
            ushort[] ushorts = new ushort[bytes.Length / 2];
            byte[] tempBytes = new byte[2];

            // An odd-length input leaves its last byte unconverted, since the result holds Length
            // / 2 values.
            for (int i = 0; i < (bytes.Length - 1); i += 2)
            {
                tempBytes[0] = bytes[i];
                tempBytes[1] = bytes[i + 1];
                if (bytesWrap)
                {
                    tempBytes[0] = bytes[i + 1];
                    tempBytes[1] = bytes[i];
                }

                ushorts[i / 2] = BitConverter.ToUInt16(tempBytes, 0);
            }

            return ushorts;
        }

        /// <summary>
        /// Trace for {0x1234}: ToByteArray gives 12 34, the loop turns it into 34 12, and
        /// ToUInt16Array swaps the pair again to make 0x3412. The net effect swaps the two bytes
        /// inside each register.
        /// </summary>
        public static ushort[] SwapBytesInArray(this ushort[] source)
        {
            var bytes = source.ToByteArray();
            for (int i = 1; i < bytes.Length; i+=2)
            {
                byte tempByte = bytes[i - 1];
                bytes[i - 1] = bytes[i];
                bytes[i] = tempByte;
            }

            var shorts = bytes.ToUInt16Array();
            return shorts;
        }
    }
}
