/*
 * Reads a partition table from a block device.
 */
using UsbFlash.Android.Driver;

namespace UsbFlash.Android.Partition
{
    public interface IPartitionTableCreator
    {
        IPartitionTable Read(IBlockDeviceDriver blockDevice);
    }
}
