using System;
using System.Buffers.Binary;

namespace UsbFlash.Android.Driver.Scsi.Commands
{
    /// <summary>
    /// Command status wrapper (CSW) of the bulk-only transport: 13 bytes, little-endian, that end a
    /// command. Status 0 means the command passed, 1 that it failed, 2 a phase error.
    /// </summary>
    internal class CommandStatusWrapper
    {
        public const int SIZE = 13;
        public const byte COMMAND_PASSED = 0;

        private const int SIGNATURE = 0x53425355;

        public bool IsValid { get; }

        public int Tag { get; }

        public int DataResidue { get; }

        public byte Status { get; }

        public CommandStatusWrapper(byte[] buffer)
        {
            IsValid = BinaryPrimitives.ReadInt32LittleEndian(buffer) == SIGNATURE;
            Tag = BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(4));
            DataResidue = BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(8));
            Status = buffer[12];
        }
    }
}
