/*
 * Copies a Java NIO buffer's whole contents into managed byte or sbyte arrays and then puts the
 * position back.
 */
using System;
using Java.Nio;

namespace Jalmenex.Base.Android.Extensions
{
    public static class ByteBufferExtensions
    {
        public static byte[] Array(this ByteBuffer buffer)
        {
            int lastPosition = buffer.Position();
            // Clear sets the position to 0 and the limit to capacity, so the copy covers the full
            // capacity. The limit stays at capacity afterwards.
            buffer.Clear();
            int length = buffer.Remaining();
            var array = new byte[length];
            buffer.Get(array, 0, array.Length);
            buffer.Position(lastPosition);
            return array;
        }

        public static sbyte[] SBytes(this ByteBuffer buffer)
        {
            int lastPosition = buffer.Position();
            buffer.Clear();
            int length = buffer.Remaining();
            var array = new sbyte[length];
            for (int i = 0; i < length; i++)
            {
                array[i] = buffer.Get();
            }

            buffer.Position(lastPosition);
            return array;
        }
    }
}
