/*
 * Maps a data type name, case-insensitively, to a DataType value; "float" and "float32" both give
 * Float32, and "double" and "double64" both give Double64.
 */
using System;

namespace Registrator.Core.Common
{
    public static class DataTypeConvertor
    {
        public static DataType Convert(string value)
        {
            // ToLower is called on the argument directly, so a null name throws
            // NullReferenceException.
            switch (value.ToLower())
            {
                case "uint8":
                    return DataType.Uint8;
                case "uint16":
                    return DataType.Uint16;
                case "uint32":
                    return DataType.Uint32;
                case "int16":
                    return DataType.Int16;
                case "int32":
                    return DataType.Int32;
                case "float":
                case "float32":
                    return DataType.Float32;
                case "double":
                case "double64":
                    return DataType.Double64;
                // Unrecognised names such as "int64" quietly become Double64 instead of raising an
                // error.
                default:
                    return DataType.Double64;
            }
        }
    }
}
