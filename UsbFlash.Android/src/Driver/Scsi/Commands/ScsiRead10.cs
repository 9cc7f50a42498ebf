/*
 * Builds the READ(10) command wrapper for the bulk-only transport: the device sends the blocks
 * back in a data-in stage.
 */
using System;
using System.Buffers.Binary;

namespace UsbFlash.Android.Driver.Scsi.Commands
{
    /// <summary>
    /// READ(10): reads a number of blocks from a block address.
    /// </summary>
    internal class ScsiRead10 : CommandBlockWrapper
    {
        private const byte OPERATION_CODE = 0x28;

        private readonly int blockAddress;
        private readonly short transferBlocks;

        /// <summary>
        /// The data stage expects transferBlocks times blockSize bytes, for example 32 blocks of
        /// 512 bytes is 16384.
        /// </summary>
        public ScsiRead10(sbyte lun, int blockAddress, short transferBlocks, int blockSize)
            : base(transferBlocks * blockSize, Direction.IN, lun, 10)
        {
            this.blockAddress = blockAddress;
            this.transferBlocks = transferBlocks;
        }

        protected override void SerializeCommand(Span<byte> command)
        {
            command[0] = OPERATION_CODE;
            // The block address goes big-endian in command bytes 2–5 and the block count in bytes
            // 7–8; every other byte stays zero.
            BinaryPrimitives.WriteInt32BigEndian(command.Slice(2), blockAddress);
            BinaryPrimitives.WriteInt16BigEndian(command.Slice(7), transferBlocks);
        }
    }
}
