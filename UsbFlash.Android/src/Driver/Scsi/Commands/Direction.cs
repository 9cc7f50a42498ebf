/*
 * Data direction of a SCSI command: in, out or none.
 */
namespace UsbFlash.Android.Driver.Scsi.Commands
{
    internal enum Direction
    {
        IN,
        OUT,
        NONE
    }
}
