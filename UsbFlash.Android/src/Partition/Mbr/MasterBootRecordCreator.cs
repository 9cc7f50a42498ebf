/*
 * Reads sector 0 of the block device and turns the master boot record's partition table into
 * entries. The table is valid only with 0x55 at byte 510 and 0xAA at byte 511. Each of the four
 * 16-byte slots from offset 446 gives a type byte at 4 and two little-endian 32-bit values at 8
 * and 12: the start block and the sector count.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using Java.Nio;
using UsbFlash.Android.Driver;

namespace UsbFlash.Android.Partition.Mbr
{
    internal class MasterBootRecordCreator : IPartitionTableCreator
    {
        private const int TABLE_OFFSET = 446;
        private const int ENTRY_SIZE = 16;
        private const int ENTRY_COUNT = 4;

        /// <summary>
        /// Reads the first sector: without the 0x55 0xAA signature at its end the table is not valid.
        /// Entries of type 0 are empty and left out.
        /// </summary>
        public IPartitionTable Read(IBlockDeviceDriver blockDevice)
        {
            var buffer = ByteBuffer.Allocate(MasterBootRecord.SIZE);
            blockDevice.Read(0, buffer);
            var sector = buffer.Array();

            var entries = new List<PartitionTableEntry>();
            if (sector[510] != 0x55 || sector[511] != 0xAA)
                return new MasterBootRecord(false, entries);

            for (var i = 0; i < ENTRY_COUNT; i++)
            {
                // Slot i starts at 446 + 16 * i, so slot 3, for example, spans bytes 494 to 509,
                // just before the signature.
                var entry = sector.AsSpan(TABLE_OFFSET + i * ENTRY_SIZE, ENTRY_SIZE);
                var type = entry[4];
                if (type == 0)
                    continue;

                entries.Add(new PartitionTableEntry(type,
                    BinaryPrimitives.ReadUInt32LittleEndian(entry.Slice(8)),
                    BinaryPrimitives.ReadUInt32LittleEndian(entry.Slice(12))));
            }

            return new MasterBootRecord(true, entries);
        }
    }
}
