/*
 * Builds a file system from one partition entry and its block device.
 */
using UsbFlash.Android.Driver;
using UsbFlash.Android.Partition;

namespace UsbFlash.Android.Fs
{
    public interface IFileSystemCreator
    {
        IFileSystem Read(PartitionTableEntry entry, IBlockDeviceDriver blockDevice);
    }
}
