using System;

namespace UsbFlash.Android.Driver.Scsi.Commands
{
    /// <summary>
    /// READ CAPACITY(10): 8 bytes, big-endian: the address of the last block, then the block length.
    /// </summary>
    internal class ScsiReadCapacity : CommandBlockWrapper
    {
        public const int RESPONSE_LENGTH = 8;

        private const byte OPERATION_CODE = 0x25;

        public ScsiReadCapacity(sbyte lun) : base(RESPONSE_LENGTH, Direction.IN, lun, 10)
        {
        }

        protected override void SerializeCommand(Span<byte> command)
        {
            command[0] = OPERATION_CODE;
        }
    }
}
