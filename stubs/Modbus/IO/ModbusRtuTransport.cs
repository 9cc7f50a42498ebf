// Stands in for NModbus4's Modbus RTU transport: slave address, PDU and CRC-16 (polynomial 0xA001,
// low byte first) per frame; the reply length follows from its function code.
namespace Modbus.IO
{
    internal class ModbusRtuTransport : ModbusTransport
    {
        internal ModbusRtuTransport(IStreamResource streamResource)
            : base(streamResource)
        {
        }

        internal override void WriteRequest(byte slaveAddress, byte[] pdu)
        {
            byte[] frame = new byte[pdu.Length + 3];
            frame[0] = slaveAddress;
            System.Array.Copy(pdu, 0, frame, 1, pdu.Length);
            ushort crc = Crc16(frame, 0, pdu.Length + 1);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);

            StreamResource.DiscardInBuffer();
            StreamResource.Write(frame, 0, frame.Length);
        }

        internal override byte[] ReadReply(byte slaveAddress, byte requestFunction)
        {
            byte[] head = new byte[3];
            ReadExactly(head, 0, 3);
            byte function = head[1];

            int pduLength;
            // Only the request's own exception code counts as an exception reply, and besides it
            // only function codes 3, 4 and 16 are framed. NModbus4's RTU transport treats any
            // function code above 0x80 as an exception and also frames its other function codes.
            if (function == (requestFunction | 0x80))
            {
                pduLength = 2;
            }
            else if (function == 3 || function == 4)
            {
                pduLength = 2 + head[2];
            }
            else if (function == 16)
            {
                pduLength = 5;
            }
            else
            {
                throw new ModbusFrameException($"unexpected function code {function}");
            }

            byte[] frame = new byte[1 + pduLength + 2];
            System.Array.Copy(head, frame, 3);
            ReadExactly(frame, 3, frame.Length - 3);

            ushort crc = Crc16(frame, 0, frame.Length - 2);
            ushort received = (ushort)(frame[frame.Length - 2] | (frame[frame.Length - 1] << 8));
            if (crc != received)
            {
                throw new ModbusFrameException($"CRC {received:X4}, computed {crc:X4}");
            }

            if (frame[0] != slaveAddress)
            {
                throw new ModbusFrameException($"slave address {frame[0]}, expected {slaveAddress}");
            }

            byte[] pdu = new byte[pduLength];
            System.Array.Copy(frame, 1, pdu, 0, pduLength);
            return pdu;
        }

        internal static ushort Crc16(byte[] data, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    bool lsb = (crc & 1) != 0;
                    crc >>= 1;
                    if (lsb)
                    {
                        crc ^= 0xA001;
                    }
                }
            }

            return crc;
        }
    }
}
