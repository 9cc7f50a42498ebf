/*
 * A parsed partition table: validity flag, size and entries.
 */
using System.Collections.Generic;

namespace UsbFlash.Android.Partition
{
    public interface IPartitionTable
    {
        bool IsValid { get; }

        int Size { get; }

        IList<PartitionTableEntry> PartitionTableEntries { get; }
    }
}
