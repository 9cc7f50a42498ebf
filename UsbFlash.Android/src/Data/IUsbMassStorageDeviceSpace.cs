/*
 * Byte counts for a volume's total, free and used space.
 */
namespace UsbFlash.Android.Data
{
    public interface IUsbMassStorageDeviceSpace
    {
        long Capacity { get; }
        long FreeSpace { get; }
        long OccupiedSpace { get; }
    }
}
