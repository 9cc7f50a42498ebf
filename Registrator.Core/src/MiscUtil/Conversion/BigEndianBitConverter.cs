using System;

namespace MiscUtil.Conversion
{
    /// <summary>
    /// Equivalent of System.BitConverter, but with big-endian byte order.
    /// </summary>
    public sealed class BigEndianBitConverter : EndianBitConverter
    {
        /// <summary>
        /// Indicates the byte order ("endianness") in which data is converted using this class.
        /// </summary>
        /// <remarks>
        /// Different computer architectures store data using different byte orders. "Big-endian"
        /// means the most significant byte is on the left end of a word. "Little-endian" means the 
        /// most significant byte is on the right end of a word.
        /// </remarks>
        /// <returns>true if this converter is little-endian, false otherwise.</returns>
        public sealed override bool IsLittleEndian()
        {
            return false;
        }

        /// <summary>
        /// Indicates the byte order ("endianness") in which data is converted using this class.
        /// </summary>
        public sealed override Endianness Endianness
        {
            get { return Endianness.BigEndian; }
        }

        /// <summary>
        /// Copies the specified number of bytes from value to buffer, starting at index.
        /// </summary>
        /// <param name="value">The value to copy</param>
        /// <param name="bytes">The number of bytes to copy</param>
        /// <param name="buffer">The buffer to copy the bytes into</param>
        /// <param name="index">The index to start at</param>
        protected override void CopyBytesImpl(long value, int bytes, byte[] buffer, int index)
        {
            // Bytes are written from the last position backward, so the least significant byte
            // lands at index + bytes - 1. For example, value 0x1234 with bytes 2 and index 0 gives
            // buffer[0] = 0x12 and buffer[1] = 0x34.
            int endOffset = index + bytes - 1;
            for (int i = 0; i < bytes; i++)
            {
                // Only the low "bytes" bytes of value are stored; any higher bytes are dropped.
                buffer[endOffset - i] = (byte)(value & 0xff);
                value >>= 8;
            }
        }

        /// <summary>
        /// Returns a value built from the specified number of bytes from the given buffer,
        /// starting at index.
        /// </summary>
        /// <param name="buffer">The data in byte array format</param>
        /// <param name="startIndex">The first index to use</param>
        /// <param name="bytesToConvert">The number of bytes to use</param>
        /// <returns>The value of the bytes as a long, assuming the value's MSB is at index 0</returns>
        protected override long FromBytes(byte[] buffer, int startIndex, int bytesToConvert)
        {
            long ret = 0;
            for (int i = 0; i < bytesToConvert; i++)
            {
                // Each step shifts the total left by 8 and puts the next byte in the low position,
                // so the first byte read ends up most significant. For example, {0x12, 0x34} gives
                // 0x1234.
                ret = unchecked((ret << 8) | buffer[startIndex + i]);
            }
            return ret;
        }
    }
}
