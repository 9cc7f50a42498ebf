/*
 * Builds a byte image of a stick with an MBR and one FAT32 volume and serves it through an
 * in-memory bulk-only transport. It checks that the SCSI block device, the partition table factory
 * and the FAT32 file system read capacity, free space and label from that image. BulkOnlyStick
 * answers each command wrapper by preparing data-in bytes and a status wrapper, and BulkInTransfer
 * hands these out in that order. The device's Init runs before the partition table is read.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Text;
using Android.Hardware.Usb;
using Java.Nio;
using UsbFlash.Android.Communication;
using UsbFlash.Android.Driver.Scsi;
using UsbFlash.Android.Partition;
using Xunit;

namespace Registrator.Tests.UsbFlash
{
    public class StorageStackTests
    {
        /// <summary>
        /// Sector size used for the image, for the reported block length and for converting SCSI
        /// block numbers to byte offsets.
        /// </summary>
        private const int SECTOR = 512;

        // The FAT32 volume of the image: 1 sector per cluster, 32 reserved sectors, 2 FATs of 1 sector,
        // 100 data clusters; it starts right after the MBR.
        private const int PARTITION_LBA = 1;
        private const int RESERVED = 32;
        private const int CLUSTERS = 100;
        /// <summary>
        /// 32 + 2 + 100 = 134 sectors, the partition length written into both the MBR and the boot
        /// sector.
        /// </summary>
        private const int TOTAL_SECTORS = RESERVED + 2 + CLUSTERS;

        /// <summary>
        /// An MBR with one FAT32 partition; FSInfo either gives the free count or says it is not known,
        /// and then the FAT (12 clusters in use) is what tells it.
        /// </summary>
        private static byte[] Image(int? fsInfoFreeClusters)
        {
            // 135 sectors of 512 bytes, that is 69120 bytes: the MBR sector plus the partition.
            var image = new byte[(PARTITION_LBA + TOTAL_SECTORS) * SECTOR];
            var mbr = image.AsSpan(0, SECTOR);
            // The first partition entry starts at byte 446. Type 0x0C marks FAT32 with LBA
            // addressing, and the entry then gives start sector 1 and length 134.
            mbr[446 + 4] = 0x0C;
            BinaryPrimitives.WriteInt32LittleEndian(mbr.Slice(446 + 8), PARTITION_LBA);
            BinaryPrimitives.WriteInt32LittleEndian(mbr.Slice(446 + 12), TOTAL_SECTORS);
            // The boot signature closes the MBR; the invalid-table test clears its first byte.
            mbr[510] = 0x55;
            mbr[511] = 0xAA;

            var boot = image.AsSpan(PARTITION_LBA * SECTOR, SECTOR);
            // BIOS parameter block: bytes per sector, sectors per cluster, reserved sectors, FAT
            // count, total sectors, sectors per FAT, root directory cluster 2 and the FSInfo
            // sector at partition sector 1.
            BinaryPrimitives.WriteInt16LittleEndian(boot.Slice(0x0B), SECTOR);
            boot[0x0D] = 1;
            BinaryPrimitives.WriteInt16LittleEndian(boot.Slice(0x0E), RESERVED);
            boot[0x10] = 2;
            BinaryPrimitives.WriteInt32LittleEndian(boot.Slice(0x20), TOTAL_SECTORS);
            BinaryPrimitives.WriteInt32LittleEndian(boot.Slice(0x24), 1);
            BinaryPrimitives.WriteInt32LittleEndian(boot.Slice(0x2C), 2);
            BinaryPrimitives.WriteInt16LittleEndian(boot.Slice(0x30), 1);
            // An 11-character label padded with spaces, followed by the file system type; the
            // label is expected back without the padding.
            Encoding.ASCII.GetBytes("TESTSTICK  FAT32   ").CopyTo(boot.Slice(0x47));
            boot[510] = 0x55;
            boot[511] = 0xAA;

            // FSInfo is at partition sector 1, which is image sector 2. The lead signature at
            // offset 0 and the structure signature at 484 must be present, and the free count at
            // 488 holds the given number or 0xFFFFFFFF for unknown.
            var fsInfo = image.AsSpan((PARTITION_LBA + 1) * SECTOR, SECTOR);
            BinaryPrimitives.WriteInt32LittleEndian(fsInfo, 0x41615252);
            BinaryPrimitives.WriteInt32LittleEndian(fsInfo.Slice(484), 0x61417272);
            BinaryPrimitives.WriteUInt32LittleEndian(fsInfo.Slice(488), fsInfoFreeClusters.HasValue ? (uint)fsInfoFreeClusters.Value : 0xFFFFFFFF);

            // FAT entries 0 and 1 are reserved; clusters 2..13 are in use (a chain ended by an end mark).
            var fat = image.AsSpan((PARTITION_LBA + RESERVED) * SECTOR, SECTOR);
            // The FAT begins after the 32 reserved sectors, at image sector 33.
            BinaryPrimitives.WriteInt32LittleEndian(fat, 0x0FFFFFF8);
            BinaryPrimitives.WriteInt32LittleEndian(fat.Slice(4), 0x0FFFFFFF);
            // Clusters 2 to 12 each point to the next and 13 ends the chain, so 12 entries are in
            // use and 100 − 12 = 88 clusters count as free when FSInfo gives no number.
            for (var cluster = 2; cluster < 14; cluster++)
                BinaryPrimitives.WriteInt32LittleEndian(fat.Slice(cluster * 4), cluster == 13 ? 0x0FFFFFFF : cluster + 1);
            return image;
        }

        [Theory]
        [InlineData(60, 60)]
        [InlineData(null, CLUSTERS - 12)]
        public void Capacity_and_free_space_are_read_from_the_FAT32_partition_over_bulk_only_SCSI(int? fsInfoFreeClusters, int freeClusters)
        {
            var device = new ScsiBlockDeviceNio(new BulkOnlyStick(Image(fsInfoFreeClusters)), 0);
            device.Init();

            // Reads the MBR through the initialized device, so Init has to come first.
            var table = PartitionTableFactory.CreatePartitionTable(device);
            Assert.True(table.IsValid);
            var fileSystem = Partition.CreatePartition(table.PartitionTableEntries.Single(), device).FileSystem;

            // Capacity counts data clusters only: 100 × 512 = 51200 bytes, without the reserved
            // and FAT sectors.
            Assert.Equal(CLUSTERS * SECTOR, fileSystem.Capacity);
            // With FSInfo at 60 the free space is 60 × 512 = 30720 bytes; with an unknown count it
            // is 88 × 512 = 45056, counted from the FAT.
            Assert.Equal(freeClusters * SECTOR, fileSystem.FreeSpace);
            Assert.Equal("TESTSTICK", fileSystem.VolumeLabel);
        }

        /// <summary>
        /// Without a partition table the device is given up (UsbMassStorageDevice stops at an invalid table).
        /// </summary>
        [Fact]
        public void An_image_without_an_MBR_signature_gives_an_invalid_table()
        {
            var image = Image(60);
            // Clearing the first signature byte makes the MBR unreadable as a partition table.
            image[510] = 0;

            var device = new ScsiBlockDeviceNio(new BulkOnlyStick(image), 0);
            device.Init();
            var table = PartitionTableFactory.CreatePartitionTable(device);

            Assert.False(table.IsValid);
            Assert.Empty(table.PartitionTableEntries);
        }

        /// <summary>
        /// A stick answering the bulk-only transport: a CBW goes out, the data of INQUIRY, READ CAPACITY(10)
        /// and READ(10) comes in (WRITE(10) data goes out), then a CSW comes in.
        /// </summary>
        private sealed class BulkOnlyStick : IUsbCommunication
        {
            private readonly byte[] image;
            /// <summary>
            /// Bytes waiting for the next bulk-in reads, and how far they have been handed out.
            /// </summary>
            private byte[] dataIn = new byte[0];
            private int dataInPosition;
            /// <summary>
            /// Where incoming WRITE(10) data goes and how many bytes are still expected. While
            /// writeLeft is positive, bulk-out transfers are taken as data, not as command
            /// wrappers.
            /// </summary>
            private int writeOffset = -1;
            private int writeLeft;
            /// <summary>
            /// Status wrapper for the current command, returned once dataIn is used up.
            /// </summary>
            private byte[] status;

            public BulkOnlyStick(byte[] image)
            {
                this.image = image;
            }

            public UsbEndpoint InEndpoint => null;
            public UsbEndpoint OutEndpoint => null;
            public UsbInterface UsbInterface => null;

            public bool Init() => true;

            public int BulkOutTransfer(ByteBuffer src)
            {
                var bytes = new byte[src.Remaining()];
                src.Get(bytes);
                if (writeLeft > 0)
                {
                    Buffer.BlockCopy(bytes, 0, image, writeOffset, bytes.Length);
                    writeOffset += bytes.Length;
                    writeLeft -= bytes.Length;
                    return bytes.Length;
                }

                // Any other bulk-out transfer must begin with the CBW signature; the SCSI command
                // block starts at byte 15 of the wrapper.
                Assert.Equal(0x43425355, BinaryPrimitives.ReadInt32LittleEndian(bytes));
                var command = bytes.AsSpan(15);
                // For READ(10) and WRITE(10), the block address is big-endian at command bytes 2
                // to 5 and the block count at bytes 7 to 8; both become byte offsets here. For
                // example, a READ of block 33 with count 1 covers bytes 16896 to 17408.
                var block = BinaryPrimitives.ReadInt32BigEndian(command.Slice(2)) * SECTOR;
                var length = BinaryPrimitives.ReadInt16BigEndian(command.Slice(7)) * SECTOR;
                dataIn = new byte[0];
                switch (command[0])
                {
                    case 0x12:
                        // INQUIRY gets 36 zero bytes.
                        dataIn = new byte[36];
                        break;
                    case 0x25:
                        dataIn = new byte[8];
                        // READ CAPACITY returns the last block address, 135 − 1 = 134, followed by
                        // the block length of 512.
                        BinaryPrimitives.WriteInt32BigEndian(dataIn, image.Length / SECTOR - 1);
                        BinaryPrimitives.WriteInt32BigEndian(dataIn.AsSpan(4), SECTOR);
                        break;
                    case 0x28:
                        dataIn = image.AsSpan(block, length).ToArray();
                        break;
                    case 0x2A:
                        // WRITE sends nothing in; its data arrive in the bulk-out transfers that
                        // follow.
                        writeOffset = block;
                        writeLeft = length;
                        break;
                }

                dataInPosition = 0;
                status = new byte[13];
                // The CSW carries its signature and echoes the tag from CBW bytes 4 to 7; its
                // residue and status bytes stay zero.
                BinaryPrimitives.WriteInt32LittleEndian(status, 0x53425355);
                bytes.AsSpan(4, 4).CopyTo(status.AsSpan(4));
                return bytes.Length;
            }

            public int BulkInTransfer(ByteBuffer dest)
            {
                if (dataInPosition < dataIn.Length)
                {
                    // Hands out no more than the caller's buffer has room for, so a larger read is
                    // served over several calls.
                    var count = Math.Min(dest.Remaining(), dataIn.Length - dataInPosition);
                    dest.Put(dataIn, dataInPosition, count);
                    dataInPosition += count;
                    return count;
                }

                // After the data, or at once if there was none, the status wrapper completes the
                // command.
                dest.Put(status);
                return status.Length;
            }

            public int BulkOutTransfer(MemoryStream src) => throw new NotSupportedException();
            public int BulkInTransfer(MemoryStream dest) => throw new NotSupportedException();
            public int ControlTransfer(UsbAddressing requestType, int request, int value, int index, MemoryStream buffer, int length) => throw new NotSupportedException();
            public int ControlTransfer(UsbAddressing requestType, int request, int value, int index, ByteBuffer buffer, int length) => throw new NotSupportedException();
            public int ControlTransfer(UsbAddressing requestType, int request, int value, int index, byte[] buffer, int length) => throw new NotSupportedException();
            public void ResetDevice() { }
            public void ClearFeatureHalt(UsbEndpoint endpoint) { }
            public void Close() { }
        }
    }
}
