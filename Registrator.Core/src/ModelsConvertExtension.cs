/*
 * Reads and packs single bits of a byte, where index 0 is the least significant bit.
 */
using Registrator.Core.Models;
using Registrator.DAL.Db.Models;
using System;

namespace Registrator.Core
{
    public static class ModelsConvertExtension
    {
        public static bool GetBit(this byte value, int index)
        {
            var array = new System.Collections.BitArray(BitConverter.GetBytes((Int16)value));
            return array[index];
        }

        public static byte ToByte(this bool[] array)
        {
            // Element 0 becomes bit 0; for example {true, false, true} gives 5.
            var bytes = new System.Collections.BitArray(array);
            var bytesArray = new byte[1];
            bytes.CopyTo(bytesArray, 0);
            return bytesArray[0];
        }
    }
}
