/*
 * Reasons a USB flash drive failed to mount; Undefined is the default value.
 */
namespace Registrator.Core.Usb
{
    public enum AttachUsbError
    {
        Undefined,
        FormatNotsupported
    }
}
