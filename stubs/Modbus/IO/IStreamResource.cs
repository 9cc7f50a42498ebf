// Stands in for NModbus4's Modbus.IO.IStreamResource: the byte stream a Modbus master talks over
// (implemented in Core by TcpSocketClientWrapper and by the USB-serial stream of the Android part).
using System;

namespace Modbus.IO
{
    public interface IStreamResource : IDisposable
    {
        int InfiniteTimeout { get; }

        int ReadTimeout { get; set; }

        int WriteTimeout { get; set; }

        void DiscardInBuffer();

        int Read(byte[] buffer, int offset, int count);

        void Write(byte[] buffer, int offset, int count);
    }
}
