/*
 * Pairs each numeric data type code, 0 to 7, with its text name and collects the pairs in a lookup
 * dictionary keyed by code.
 */
using System.Collections.Generic;

namespace Registrator.DAL.Db.Models
{
    public static class DataType
    {
        public static byte Uint8Code = 0;
        public static byte Uint16Code = 1;
        public static byte Uint32Code = 2;
        public static byte Int8Code = 3;
        public static byte Int16Code = 4;
        public static byte Int32Code = 5;
        public static byte FloatCode = 6;
        public static byte DoubleCode = 7;

        public static string Uint8 = "uint8";
        public static string Uint16 = "uint16";
        public static string Uint32 = "uint32";
        public static string Int8 = "int8";
        public static string Int16 = "int16";
        public static string Int32 = "int32";
        public static string Float = "float";
        public static string Double = "double";

        /// <summary>
        /// Static initializers run in declaration order, so the codes and names above are set
        /// before this map is built. Changing those fields later does not update the map, and an
        /// unknown code passed to the indexer throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<int, string> types = new Dictionary<int, string>()
        {
            {Uint8Code,Uint8 },
            {Uint16Code,Uint16 },
            {Uint32Code,Uint32 },
            {Int8Code,Int8 },
            {Int16Code,Int16 },
            {Int32Code,Int32 },
            {FloatCode,Float },
            {DoubleCode,Double }
        };
    }
}
