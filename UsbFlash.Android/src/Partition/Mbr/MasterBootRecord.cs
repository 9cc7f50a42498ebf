using System.Collections.Generic;

namespace UsbFlash.Android.Partition.Mbr
{
    /// <summary>
    /// The partition table of a master boot record: up to four primary partitions.
    /// </summary>
    internal class MasterBootRecord : IPartitionTable
    {
        public const int SIZE = 512;

        public bool IsValid { get; }

        public int Size => SIZE;

        public IList<PartitionTableEntry> PartitionTableEntries { get; }

        public MasterBootRecord(bool isValid, IList<PartitionTableEntry> partitionTableEntries)
        {
            IsValid = isValid;
            PartitionTableEntries = partitionTableEntries;
        }
    }
}
