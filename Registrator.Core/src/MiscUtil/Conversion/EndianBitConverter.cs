// The abstract base of the vendored MiscUtil converters (BigEndianBitConverter, LittleEndianBitConverter),
// which did not come with them: only the members they override and the project calls.
namespace MiscUtil.Conversion
{
    /// <summary>
    /// Equivalent of System.BitConverter, but with the byte order chosen by the derived class.
    /// </summary>
    public abstract class EndianBitConverter
    {
        /// <summary>
        /// Indicates the byte order ("endianness") in which data is converted using this class.
        /// </summary>
        public abstract bool IsLittleEndian();

        /// <summary>
        /// Indicates the byte order ("endianness") in which data is converted using this class.
        /// </summary>
        public abstract Endianness Endianness { get; }

        /// <summary>
        /// Copies the specified number of bytes from value to buffer, starting at index.
        /// </summary>
        protected abstract void CopyBytesImpl(long value, int bytes, byte[] buffer, int index);

        /// <summary>
        /// Returns a value built from the specified number of bytes from the given buffer,
        /// starting at index.
        /// </summary>
        protected abstract long FromBytes(byte[] buffer, int startIndex, int bytesToConvert);

        /// <summary>
        /// Returns the specified 16-bit signed integer value as an array of bytes.
        /// </summary>
        public byte[] GetBytes(short value)
        {
            byte[] buffer = new byte[2];
            CopyBytesImpl(value, 2, buffer, 0);
            return buffer;
        }
    }
}
