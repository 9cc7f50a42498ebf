using System;

namespace UsbFlash.Android.Driver.Scsi.Commands
{
    /// <summary>
    /// INQUIRY: the standard inquiry data of the unit (its first byte holds the peripheral device type).
    /// </summary>
    internal class ScsiInquiry : CommandBlockWrapper
    {
        private const byte OPERATION_CODE = 0x12;

        private readonly byte allocationLength;

        public ScsiInquiry(sbyte lun, byte allocationLength) : base(allocationLength, Direction.IN, lun, 6)
        {
            this.allocationLength = allocationLength;
        }

        protected override void SerializeCommand(Span<byte> command)
        {
            command[0] = OPERATION_CODE;
            command[4] = allocationLength;
        }
    }
}
