using System;

namespace UsbFlash.Android.Driver.Scsi.Commands
{
    /// <summary>
    /// TEST UNIT READY: no data; the status tells whether the unit can take media commands.
    /// </summary>
    internal class ScsiTestUnitReady : CommandBlockWrapper
    {
        private const byte OPERATION_CODE = 0x00;

        public ScsiTestUnitReady(sbyte lun) : base(0, Direction.NONE, lun, 6)
        {
        }

        protected override void SerializeCommand(Span<byte> command)
        {
            command[0] = OPERATION_CODE;
        }
    }
}
