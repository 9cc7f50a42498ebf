// Stand-in for Mono.Android's Java.Nio (Android is the host and is not on this machine): a heap ByteBuffer
// over a byte array with Java's position/limit/capacity rules and byte order.
using System;

namespace Java.Nio
{
    public class BufferUnderflowException : Java.Lang.RuntimeException
    {
    }

    public class BufferOverflowException : Java.Lang.RuntimeException
    {
    }

    public sealed class ByteOrder : Java.Lang.Object
    {
        public static readonly ByteOrder BigEndian = new ByteOrder("BIG_ENDIAN");
        public static readonly ByteOrder LittleEndian = new ByteOrder("LITTLE_ENDIAN");

        private readonly string name;

        private ByteOrder(string name)
        {
            this.name = name;
        }

        public override string ToString() => name;
    }

    public sealed class ByteBuffer : Java.Lang.Object
    {
        private readonly byte[] hb;
        private readonly int offset;
        private readonly int capacity;
        private int position;
        private int limit;
        private ByteOrder order = ByteOrder.BigEndian;

        private ByteBuffer(byte[] array, int offset, int capacity)
        {
            hb = array;
            this.offset = offset;
            this.capacity = capacity;
            limit = capacity;
        }

        public static ByteBuffer Allocate(int capacity)
        {
            if (capacity < 0)
            {
                throw new Java.Lang.IllegalArgumentException("capacity < 0");
            }

            return new ByteBuffer(new byte[capacity], 0, capacity);
        }

        public static ByteBuffer Wrap(byte[] array) => new ByteBuffer(array, 0, array.Length);

        /// <summary>The backing array itself (not a copy), as in Java.</summary>
        public byte[] Array() => hb;

        public int Capacity() => capacity;

        public int Position() => position;

        public ByteBuffer Position(int newPosition)
        {
            if (newPosition < 0 || newPosition > limit)
            {
                throw new Java.Lang.IllegalArgumentException("newPosition");
            }

            position = newPosition;
            return this;
        }

        public int Limit() => limit;

        public ByteBuffer Limit(int newLimit)
        {
            if (newLimit < 0 || newLimit > capacity)
            {
                throw new Java.Lang.IllegalArgumentException("newLimit");
            }

            limit = newLimit;
            if (position > limit)
            {
                position = limit;
            }

            return this;
        }

        public ByteBuffer Clear()
        {
            position = 0;
            limit = capacity;
            return this;
        }

        public ByteBuffer Flip()
        {
            limit = position;
            position = 0;
            return this;
        }

        public int Remaining() => limit - position;

        public bool HasRemaining => position < limit;

        public ByteOrder Order() => order;

        public ByteBuffer Order(ByteOrder bo)
        {
            order = bo ?? ByteOrder.BigEndian;
            return this;
        }

        /// <summary>Java's byte is signed.</summary>
        public sbyte Get() => unchecked((sbyte)hb[offset + NextGet(1)]);

        public ByteBuffer Get(byte[] dst) => Get(dst, 0, dst.Length);

        public ByteBuffer Get(byte[] dst, int off, int length)
        {
            if (length > Remaining())
            {
                throw new BufferUnderflowException();
            }

            Buffer.BlockCopy(hb, offset + position, dst, off, length);
            position += length;
            return this;
        }

        public ByteBuffer Put(byte b)
        {
            hb[offset + NextPut(1)] = b;
            return this;
        }

        public ByteBuffer Put(byte[] src) => Put(src, 0, src.Length);

        public ByteBuffer Put(byte[] src, int off, int length)
        {
            if (length > Remaining())
            {
                throw new BufferOverflowException();
            }

            Buffer.BlockCopy(src, off, hb, offset + position, length);
            position += length;
            return this;
        }

        public short GetShort() => (short)ReadBytes(NextGet(2), 2);

        public int GetInt() => (int)ReadBytes(NextGet(4), 4);

        public ByteBuffer PutShort(short value)
        {
            WriteBytes(NextPut(2), value, 2);
            return this;
        }

        public ByteBuffer PutInt(int value)
        {
            WriteBytes(NextPut(4), value, 4);
            return this;
        }

        private int NextGet(int n)
        {
            if (limit - position < n)
            {
                throw new BufferUnderflowException();
            }

            var p = position;
            position += n;
            return p;
        }

        private int NextPut(int n)
        {
            if (limit - position < n)
            {
                throw new BufferOverflowException();
            }

            var p = position;
            position += n;
            return p;
        }

        private long ReadBytes(int at, int n)
        {
            long value = 0;
            for (var i = 0; i < n; i++)
            {
                var b = hb[offset + at + (order == ByteOrder.BigEndian ? i : n - 1 - i)];
                value = (value << 8) | b;
            }

            // sign-extend from n bytes
            var shift = 64 - 8 * n;
            return (value << shift) >> shift;
        }

        private void WriteBytes(int at, long value, int n)
        {
            for (var i = 0; i < n; i++)
            {
                var b = (byte)(value >> (8 * i));
                hb[offset + at + (order == ByteOrder.BigEndian ? n - 1 - i : i)] = b;
            }
        }
    }
}
