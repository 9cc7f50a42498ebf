using UsbFlash.Android.Driver;
using UsbFlash.Android.Partition;

namespace UsbFlash.Android.Fs.Fat32
{
    internal class Fat32FileSystemCreator : IFileSystemCreator
    {
        /// <summary>
        /// The FAT32 file system of the partition, or null when the partition does not hold one.
        /// </summary>
        public IFileSystem Read(PartitionTableEntry entry, IBlockDeviceDriver blockDevice)
        {
            return Fat32FileSystem.Read(entry, blockDevice);
        }
    }
}
