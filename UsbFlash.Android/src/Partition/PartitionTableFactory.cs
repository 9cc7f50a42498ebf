using UsbFlash.Android.Driver;
using UsbFlash.Android.Partition.Mbr;

namespace UsbFlash.Android.Partition
{
    internal static class PartitionTableFactory
    {
        /// <summary>
        /// Reads the device's partition table. Only the master boot record is known; a device without
        /// one gets a table that is not valid.
        /// </summary>
        public static IPartitionTable CreatePartitionTable(IBlockDeviceDriver blockDevice)
        {
            return new MasterBootRecordCreator().Read(blockDevice);
        }
    }
}
