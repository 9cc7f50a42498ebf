namespace UsbFlash.Android.Partition
{
    /// <summary>
    /// One entry of a partition table: the partition's type and where it lies, in device blocks.
    /// </summary>
    public class PartitionTableEntry
    {
        public int PartitionType { get; }

        public long LogicalBlockAddress { get; }

        public long TotalNumberOfSectors { get; }

        public PartitionTableEntry(int partitionType, long logicalBlockAddress, long totalNumberOfSectors)
        {
            PartitionType = partitionType;
            LogicalBlockAddress = logicalBlockAddress;
            TotalNumberOfSectors = totalNumberOfSectors;
        }
    }
}
