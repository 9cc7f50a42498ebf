// Stands in for NModbus4's Modbus TCP transport: MBAP framing (transaction id, protocol id 0,
// length, unit id) around each PDU, and the checks of the reply header.
namespace Modbus.IO
{
    internal class ModbusIpTransport : ModbusTransport
    {
        // Replies carrying an earlier transaction id (late answers to a timed-out attempt) are
        // skipped, at most this many per attempt.
        private const int MaxSkippedOldReplies = 3;

        private ushort _lastTransactionId;
        private ushort _transactionId;

        internal ModbusIpTransport(IStreamResource streamResource)
            : base(streamResource)
        {
        }

        internal override void BeginRequest()
        {
            _transactionId = ++_lastTransactionId;
        }

        internal override void WriteRequest(byte slaveAddress, byte[] pdu)
        {
            byte[] frame = new byte[7 + pdu.Length];
            frame[0] = (byte)(_transactionId >> 8);
            frame[1] = (byte)_transactionId;
            frame[2] = 0;
            frame[3] = 0;
            int length = pdu.Length + 1;
            frame[4] = (byte)(length >> 8);
            frame[5] = (byte)length;
            frame[6] = slaveAddress;
            System.Array.Copy(pdu, 0, frame, 7, pdu.Length);
            StreamResource.Write(frame, 0, frame.Length);
        }

        internal override byte[] ReadReply(byte slaveAddress, byte requestFunction)
        {
            for (int skipped = 0; ; skipped++)
            {
                byte[] header = new byte[7];
                ReadExactly(header, 0, 7);
                ushort transactionId = (ushort)((header[0] << 8) | header[1]);
                ushort protocolId = (ushort)((header[2] << 8) | header[3]);
                int length = (header[4] << 8) | header[5];

                if (protocolId != 0)
                {
                    throw new ModbusFrameException($"protocol id {protocolId}, expected 0");
                }

                if (length < 3 || length > 254)
                {
                    throw new ModbusFrameException($"MBAP length {length} out of range");
                }

                byte[] pdu = new byte[length - 1];
                ReadExactly(pdu, 0, pdu.Length);

                if (transactionId != _transactionId)
                {
                    // An old reply is one whose id lies 1 to 255 below the current id, counted
                    // with wrap-around, and at most three are skipped. NModbus4 instead reads
                    // again while a reply's id lies fewer than RetryOnOldResponseThreshold
                    // (default 3) below the request's.
                    if (skipped < MaxSkippedOldReplies && IsEarlier(transactionId))
                    {
                        continue;
                    }

                    throw new ModbusFrameException($"transaction id {transactionId}, expected {_transactionId}");
                }

                if (header[6] != slaveAddress)
                {
                    throw new ModbusFrameException($"unit id {header[6]}, expected {slaveAddress}");
                }

                if (pdu[0] == (requestFunction | 0x80) && pdu.Length != 2)
                {
                    throw new ModbusFrameException($"exception reply of {pdu.Length} bytes, expected 2");
                }

                return pdu;
            }
        }

        private bool IsEarlier(ushort transactionId)
        {
            ushort distance = (ushort)(_transactionId - transactionId);
            return distance > 0 && distance < 256;
        }
    }
}
