// Stand-in for SerialTester's UsbSerialWrapper (Android is the host and is not on this machine): the Modbus
// stream resource over a USB-serial port; a read that gets nothing within ReadTimeout throws TimeoutException,
// as a serial port does.
using System;
using Android.Hardware.Usb;
using Hoho.Android.UsbSerial.Extensions;
using Modbus.IO;

namespace SerialTester
{
    public class UsbSerialWrapper : IStreamResource
    {
        private readonly SerialInputOutputManager manager;

        public UsbSerialWrapper(SerialInputOutputManager manager)
        {
            this.manager = manager;
        }

        public int InfiniteTimeout => -1;

        public int ReadTimeout { get; set; } = -1;

        public int WriteTimeout { get; set; } = -1;

        public void Open(UsbManager usbManager) => manager.Open(usbManager);

        public void DiscardInBuffer() => manager.Port.PurgeHwBuffers(true, false);

        public int Read(byte[] buffer, int offset, int count)
        {
            var chunk = new byte[count];
            var read = manager.Port.Read(chunk, ReadTimeout > 0 ? ReadTimeout : 0);
            if (read == 0)
            {
                throw new TimeoutException("The serial read timed out.");
            }

            Array.Copy(chunk, 0, buffer, offset, read);
            return read;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            var chunk = new byte[count];
            Array.Copy(buffer, offset, chunk, 0, count);
            manager.Port.Write(chunk, WriteTimeout > 0 ? WriteTimeout : 0);
        }

        public void Dispose() => manager.Close();
    }
}
