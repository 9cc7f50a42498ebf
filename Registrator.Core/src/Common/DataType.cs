/*
 * Lists the numeric value formats, from unsigned bytes through signed integers to floats.
 */
namespace Registrator.Core.Common {
    public enum DataType {
        Uint8,
        Uint16,
        Uint32,
        Int16,
        Int32,
        Float32,
        Double64,
    }
}
