using System;
using System.Buffers.Binary;
using System.Text;
using Java.Nio;
using UsbFlash.Android.Driver;
using UsbFlash.Android.Partition;

namespace UsbFlash.Android.Fs.Fat32
{
    /// <summary>
    /// The sizes of a FAT32 file system, read once from its boot sector and FSInfo sector. Capacity is
    /// the data area (clusters times cluster size); free space is the free cluster count of FSInfo, or,
    /// when FSInfo does not give a usable one, the free entries counted in the first FAT.
    /// </summary>
    internal class Fat32FileSystem : IFileSystem
    {
        private const int SECTOR_SIZE = 512;
        private const int FS_INFO_LEAD_SIGNATURE = 0x41615252;
        private const int FS_INFO_STRUCT_SIGNATURE = 0x61417272;
        private const int FAT_ENTRY_SIZE = 4;
        private const int FAT_ENTRY_MASK = 0x0FFFFFFF;

        /// <summary>
        /// The first two FAT entries are reserved; cluster n has entry n.
        /// </summary>
        private const int FIRST_CLUSTER = 2;

        /// <summary>
        /// Bytes of the FAT read at once when free clusters are counted.
        /// </summary>
        private const int FAT_READ_CHUNK = 65536;

        /// <summary>
        /// Files are not read through here: the project reaches the stick's files through its mounted
        /// folder.
        /// </summary>
        public IUsbFile RootDirectory => null;

        public string VolumeLabel { get; }

        public long Capacity { get; }

        public long OccupiedSpace => Capacity - FreeSpace;

        public long FreeSpace { get; }

        public int ChunkSize { get; }

        /// <summary>
        /// The partition type of the table entry.
        /// </summary>
        public int Type { get; }

        private Fat32FileSystem(string volumeLabel, long capacity, long freeSpace, int chunkSize, int type)
        {
            VolumeLabel = volumeLabel;
            Capacity = capacity;
            FreeSpace = freeSpace;
            ChunkSize = chunkSize;
            Type = type;
        }

        /// <summary>
        /// Null when the partition's first sector is not a FAT32 boot sector.
        /// </summary>
        internal static Fat32FileSystem Read(PartitionTableEntry entry, IBlockDeviceDriver blockDevice)
        {
            var start = entry.LogicalBlockAddress * blockDevice.BlockSize;
            var bootSector = ReadBytes(blockDevice, start, SECTOR_SIZE);
            if (bootSector[510] != 0x55 || bootSector[511] != 0xAA || Encoding.ASCII.GetString(bootSector, 0x52, 5) != "FAT32")
                return null;

            int bytesPerSector = BinaryPrimitives.ReadUInt16LittleEndian(bootSector.AsSpan(0x0B));
            int sectorsPerCluster = bootSector[0x0D];
            int reservedSectors = BinaryPrimitives.ReadUInt16LittleEndian(bootSector.AsSpan(0x0E));
            int fatCount = bootSector[0x10];
            long totalSectors = BinaryPrimitives.ReadUInt32LittleEndian(bootSector.AsSpan(0x20));
            long sectorsPerFat = BinaryPrimitives.ReadUInt32LittleEndian(bootSector.AsSpan(0x24));
            int fsInfoSector = BinaryPrimitives.ReadUInt16LittleEndian(bootSector.AsSpan(0x30));
            if (bytesPerSector == 0 || sectorsPerCluster == 0)
                return null;

            var clusterSize = bytesPerSector * sectorsPerCluster;
            var clusterCount = (totalSectors - reservedSectors - fatCount * sectorsPerFat) / sectorsPerCluster;

            var fsInfo = ReadBytes(blockDevice, start + fsInfoSector * bytesPerSector, SECTOR_SIZE);
            long freeClusters = BinaryPrimitives.ReadUInt32LittleEndian(fsInfo.AsSpan(488));
            // 0xFFFFFFFF there means "not known", and is larger than any cluster count.
            if (BinaryPrimitives.ReadInt32LittleEndian(fsInfo) != FS_INFO_LEAD_SIGNATURE
                || BinaryPrimitives.ReadInt32LittleEndian(fsInfo.AsSpan(484)) != FS_INFO_STRUCT_SIGNATURE
                || freeClusters > clusterCount)
            {
                freeClusters = CountFreeClusters(blockDevice, start + reservedSectors * bytesPerSector, clusterCount);
            }

            var volumeLabel = Encoding.ASCII.GetString(bootSector, 0x47, 11).TrimEnd(' ', '\0');
            return new Fat32FileSystem(volumeLabel, clusterCount * clusterSize, freeClusters * clusterSize, clusterSize, entry.PartitionType);
        }

        /// <summary>
        /// Counts the entries of the data clusters in the FAT at fatOffset whose value is 0 (free).
        /// </summary>
        private static long CountFreeClusters(IBlockDeviceDriver blockDevice, long fatOffset, long clusterCount)
        {
            var free = 0L;
            var fatLength = (FIRST_CLUSTER + clusterCount) * FAT_ENTRY_SIZE;
            for (long at = FIRST_CLUSTER * FAT_ENTRY_SIZE; at < fatLength; at += FAT_READ_CHUNK)
            {
                var chunk = ReadBytes(blockDevice, fatOffset + at, (int)Math.Min(FAT_READ_CHUNK, fatLength - at));
                for (var i = 0; i < chunk.Length; i += FAT_ENTRY_SIZE)
                {
                    if ((BinaryPrimitives.ReadInt32LittleEndian(chunk.AsSpan(i)) & FAT_ENTRY_MASK) == 0)
                        free++;
                }
            }

            return free;
        }

        private static byte[] ReadBytes(IBlockDeviceDriver blockDevice, long offset, int length)
        {
            var buffer = ByteBuffer.Allocate(length);
            blockDevice.Read(offset, buffer);
            return buffer.Array();
        }
    }
}
