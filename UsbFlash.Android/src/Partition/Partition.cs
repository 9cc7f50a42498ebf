using UsbFlash.Android.Driver;
using UsbFlash.Android.Fs;
using UsbFlash.Android.Fs.Fat32;

namespace UsbFlash.Android.Partition
{
    internal class Partition : IPartition
    {
        public IFileSystem FileSystem { get; }

        public string VolumeLabel => FileSystem.VolumeLabel;

        private Partition(IFileSystem fileSystem)
        {
            FileSystem = fileSystem;
        }

        /// <summary>
        /// The partition with its file system, or null when the partition holds no file system that is
        /// read here (only FAT32 is).
        /// </summary>
        public static IPartition CreatePartition(PartitionTableEntry entry, IBlockDeviceDriver blockDevice)
        {
            var fileSystem = new Fat32FileSystemCreator().Read(entry, blockDevice);
            return fileSystem == null ? null : new Partition(fileSystem);
        }
    }
}
