/*
 * Block-addressed storage: call Init, then Read and Write at a device offset through MemoryStream
 * or Java NIO buffers.
 */
using System.IO;

namespace UsbFlash.Android.Driver
{
    public interface IBlockDeviceDriver
    {
        int BlockSize { get; }

        long Blocks { get; }

        void Init();

        void Read(long deviceOffset, MemoryStream dest);

        void Read(long deviceOffset, Java.Nio.ByteBuffer dest);

        void Write(long deviceOffset, MemoryStream src);

        void Write(long deviceOffset, Java.Nio.ByteBuffer src);
    }
}
