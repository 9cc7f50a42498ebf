using System;
using System.Buffers.Binary;
using System.Threading;

namespace UsbFlash.Android.Driver.Scsi.Commands
{
    /// <summary>
    /// Command block wrapper (CBW) of the USB mass-storage bulk-only transport: 31 bytes, little-endian,
    /// carrying one SCSI command block for a logical unit. Each wrapper gets its own tag, which the
    /// device repeats in the status wrapper that closes the command.
    /// </summary>
    internal abstract class CommandBlockWrapper
    {
        public const int SIZE = 31;

        private const int SIGNATURE = 0x43425355;
        private const byte FLAG_DATA_IN = 0x80;

        private static int lastTag;

        private readonly sbyte lun;
        private readonly byte commandLength;

        /// <summary>
        /// Bytes the data stage carries, in the direction of <see cref="Direction"/>.
        /// </summary>
        public int DataTransferLength { get; }

        public Direction Direction { get; }

        public int Tag { get; } = Interlocked.Increment(ref lastTag);

        protected CommandBlockWrapper(int dataTransferLength, Direction direction, sbyte lun, byte commandLength)
        {
            DataTransferLength = dataTransferLength;
            Direction = direction;
            this.lun = lun;
            this.commandLength = commandLength;
        }

        public byte[] Serialize()
        {
            var buffer = new byte[SIZE];
            BinaryPrimitives.WriteInt32LittleEndian(buffer.AsSpan(0), SIGNATURE);
            BinaryPrimitives.WriteInt32LittleEndian(buffer.AsSpan(4), Tag);
            BinaryPrimitives.WriteInt32LittleEndian(buffer.AsSpan(8), DataTransferLength);
            buffer[12] = Direction == Direction.IN ? FLAG_DATA_IN : (byte)0;
            buffer[13] = (byte)lun;
            buffer[14] = commandLength;
            SerializeCommand(buffer.AsSpan(15, commandLength));
            return buffer;
        }

        /// <summary>
        /// Writes the SCSI command block (big-endian fields, as SCSI has them).
        /// </summary>
        protected abstract void SerializeCommand(Span<byte> command);
    }
}
