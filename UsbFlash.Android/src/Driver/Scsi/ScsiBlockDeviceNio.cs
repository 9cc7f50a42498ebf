using System;
using System.Buffers.Binary;
using System.IO;
using Java.Nio;
using UsbFlash.Android.Communication;
using UsbFlash.Android.Driver.Scsi.Commands;

namespace UsbFlash.Android.Driver.Scsi
{
    /// <summary>
    /// One logical unit of a USB mass-storage device, spoken to with SCSI commands over the bulk-only
    /// transport: a command goes out as a CBW, its data follows in the command's direction, and the
    /// device ends it with a CSW. Device offsets are in bytes; the blocks that cover them are read and
    /// written. A transfer or protocol failure throws <see cref="Java.IO.IOException"/>.
    /// </summary>
    internal class ScsiBlockDeviceNio : IBlockDeviceDriver
    {
        /// <summary>
        /// The most bytes asked for in one bulk transfer, and carried by one READ(10) or WRITE(10).
        /// </summary>
        private const int MAX_TRANSFER = 16384;

        private const byte INQUIRY_LENGTH = 36;

        /// <summary>
        /// Peripheral device type of a direct-access block device (a disk or a stick), as opposed to a
        /// CD-ROM unit some sticks also show.
        /// </summary>
        private const int DIRECT_ACCESS_BLOCK_DEVICE = 0x00;

        private readonly IUsbCommunication usbCommunication;
        private readonly sbyte lun;

        public int BlockSize { get; private set; }

        public long Blocks { get; private set; }

        public ScsiBlockDeviceNio(IUsbCommunication usbCommunication, sbyte lun)
        {
            this.usbCommunication = usbCommunication;
            this.lun = lun;
        }

        /// <summary>
        /// Asks the unit what it is, whether it is ready (else <see cref="UnitNotReady"/>) and its size.
        /// </summary>
        public void Init()
        {
            var inquiry = new byte[INQUIRY_LENGTH];
            if (!Transfer(new ScsiInquiry(lun, INQUIRY_LENGTH), inquiry, 0))
                throw new Java.IO.IOException("INQUIRY failed");

            if ((inquiry[0] & 0x1F) != DIRECT_ACCESS_BLOCK_DEVICE)
                throw new Java.IO.IOException($"Unsupported peripheral device type {inquiry[0] & 0x1F}");

            if (!Transfer(new ScsiTestUnitReady(lun), null, 0))
                throw new UnitNotReady();

            var capacity = new byte[ScsiReadCapacity.RESPONSE_LENGTH];
            if (!Transfer(new ScsiReadCapacity(lun), capacity, 0))
                throw new Java.IO.IOException("READ CAPACITY failed");

            Blocks = BinaryPrimitives.ReadUInt32BigEndian(capacity) + 1L;
            BlockSize = BinaryPrimitives.ReadInt32BigEndian(capacity.AsSpan(4));
        }

        /// <summary>
        /// Fills the remaining bytes of the buffer from the device offset on.
        /// </summary>
        public void Read(long deviceOffset, ByteBuffer dest)
        {
            var length = dest.Remaining();
            dest.Put(ReadBytes(deviceOffset, length), 0, length);
        }

        /// <summary>
        /// Fills the stream from its position to its length.
        /// </summary>
        public void Read(long deviceOffset, MemoryStream dest)
        {
            var length = (int)(dest.Length - dest.Position);
            dest.Write(ReadBytes(deviceOffset, length), 0, length);
        }

        /// <summary>
        /// Writes the remaining bytes of the buffer at the device offset.
        /// </summary>
        public void Write(long deviceOffset, ByteBuffer src)
        {
            var data = new byte[src.Remaining()];
            src.Get(data);
            WriteBytes(deviceOffset, data);
        }

        /// <summary>
        /// Writes the stream from its position to its length.
        /// </summary>
        public void Write(long deviceOffset, MemoryStream src)
        {
            var data = new byte[src.Length - src.Position];
            src.Read(data, 0, data.Length);
            WriteBytes(deviceOffset, data);
        }

        private byte[] ReadBytes(long deviceOffset, int length)
        {
            var skip = (int)(deviceOffset % BlockSize);
            var blocks = ReadBlocks(deviceOffset / BlockSize, (skip + length + BlockSize - 1) / BlockSize);
            var data = new byte[length];
            Buffer.BlockCopy(blocks, skip, data, 0, length);
            return data;
        }

        private void WriteBytes(long deviceOffset, byte[] data)
        {
            var firstBlock = deviceOffset / BlockSize;
            var skip = (int)(deviceOffset % BlockSize);
            var count = (skip + data.Length + BlockSize - 1) / BlockSize;
            // Blocks the data covers only in part keep the rest of their bytes: they are read first.
            var blocks = skip == 0 && data.Length % BlockSize == 0
                ? new byte[count * BlockSize]
                : ReadBlocks(firstBlock, count);
            Buffer.BlockCopy(data, 0, blocks, skip, data.Length);

            var perCommand = Math.Max(1, MAX_TRANSFER / BlockSize);
            for (var done = 0; done < count; done += perCommand)
            {
                var number = Math.Min(perCommand, count - done);
                if (!Transfer(new ScsiWrite10(lun, (int)(firstBlock + done), (short)number, BlockSize), blocks, done * BlockSize))
                    throw new Java.IO.IOException($"WRITE(10) of block {firstBlock + done} failed");
            }
        }

        private byte[] ReadBlocks(long firstBlock, int count)
        {
            var data = new byte[count * BlockSize];
            var perCommand = Math.Max(1, MAX_TRANSFER / BlockSize);
            for (var done = 0; done < count; done += perCommand)
            {
                var number = Math.Min(perCommand, count - done);
                if (!Transfer(new ScsiRead10(lun, (int)(firstBlock + done), (short)number, BlockSize), data, done * BlockSize))
                    throw new Java.IO.IOException($"READ(10) of block {firstBlock + done} failed");
            }

            return data;
        }

        /// <summary>
        /// Runs one command: CBW out, the data stage from or into data (at offset), CSW in. True when
        /// the command passed.
        /// </summary>
        private bool Transfer(CommandBlockWrapper command, byte[] data, int offset)
        {
            if (usbCommunication.BulkOutTransfer(ByteBuffer.Wrap(command.Serialize())) != CommandBlockWrapper.SIZE)
                throw new Java.IO.IOException("Writing the command block failed");

            var length = command.DataTransferLength;
            for (var done = 0; done < length;)
            {
                var chunk = Math.Min(length - done, MAX_TRANSFER);
                int transferred;
                if (command.Direction == Direction.IN)
                {
                    var buffer = ByteBuffer.Allocate(chunk);
                    transferred = usbCommunication.BulkInTransfer(buffer);
                    if (transferred > 0)
                        Buffer.BlockCopy(buffer.Array(), 0, data, offset + done, transferred);
                }
                else
                {
                    transferred = usbCommunication.BulkOutTransfer(ByteBuffer.Wrap(data.AsSpan(offset + done, chunk).ToArray()));
                }

                if (transferred < 0)
                    throw new Java.IO.IOException("Bulk transfer failed");

                done += transferred;
                // A short packet ends the data stage.
                if (transferred < chunk)
                    break;
            }

            var statusBuffer = ByteBuffer.Allocate(CommandStatusWrapper.SIZE);
            if (usbCommunication.BulkInTransfer(statusBuffer) != CommandStatusWrapper.SIZE)
                throw new Java.IO.IOException("Reading the command status failed");

            var status = new CommandStatusWrapper(statusBuffer.Array());
            if (!status.IsValid || status.Tag != command.Tag)
                throw new Java.IO.IOException("Command status signature or tag is wrong");

            return status.Status == CommandStatusWrapper.COMMAND_PASSED;
        }
    }
}
