/*
 * Byte-order choices, with BigEndian being 0 and so the default value.
 */
namespace MiscUtil.Conversion
{
    public enum Endianness
    {
        LittleEndian = 1,
        BigEndian = 0
    }
}
