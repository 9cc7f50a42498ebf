// Stands in for NModbus4's Modbus.Device.ModbusMaster: the master functions the project calls,
// read holding registers (3), read input registers (4) and write multiple registers (16), over the
// transport's framing. Disposing the master disposes the transport and so the stream, once.
using System;
using Modbus.IO;

namespace Modbus.Device
{
    public abstract class ModbusMaster : IDisposable
    {
        private const byte ReadHoldingRegistersFunction = 3;
        private const byte ReadInputRegistersFunction = 4;
        private const byte WriteMultipleRegistersFunction = 16;
        private const int MaxReadRegisters = 125;
        private const int MaxWriteRegisters = 123;

        internal ModbusMaster(ModbusTransport transport)
        {
            Transport = transport;
        }

        public ModbusTransport Transport { get; }

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(ReadHoldingRegistersFunction, slaveAddress, startAddress, numberOfPoints);
        }

        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(ReadInputRegistersFunction, slaveAddress, startAddress, numberOfPoints);
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (data.Length == 0 || data.Length > MaxWriteRegisters)
            {
                throw new ArgumentException($"Register count must be 1..{MaxWriteRegisters}.", nameof(data));
            }

            byte[] request = new byte[6 + data.Length * 2];
            request[0] = WriteMultipleRegistersFunction;
            PutUInt16(request, 1, startAddress);
            PutUInt16(request, 3, (ushort)data.Length);
            request[5] = (byte)(data.Length * 2);
            for (int i = 0; i < data.Length; i++)
            {
                PutUInt16(request, 6 + i * 2, data[i]);
            }

            Transport.UnicastMessage(slaveAddress, request, reply =>
            {
                if (reply.Length != 5)
                {
                    throw new ModbusFrameException($"write reply of {reply.Length} bytes, expected 5");
                }

                if (GetUInt16(reply, 1) != startAddress || GetUInt16(reply, 3) != data.Length)
                {
                    throw new ModbusFrameException("write reply does not echo the start address and register count");
                }
            });
        }

        private ushort[] ReadRegisters(byte function, byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            if (numberOfPoints == 0 || numberOfPoints > MaxReadRegisters)
            {
                throw new ArgumentException($"Register count must be 1..{MaxReadRegisters}.", nameof(numberOfPoints));
            }

            byte[] request = new byte[5];
            request[0] = function;
            PutUInt16(request, 1, startAddress);
            PutUInt16(request, 3, numberOfPoints);

            byte[] reply = Transport.UnicastMessage(slaveAddress, request, r =>
            {
                if (r.Length < 2 || r[1] != numberOfPoints * 2 || r.Length != 2 + numberOfPoints * 2)
                {
                    throw new ModbusFrameException($"read reply of {r.Length} bytes for {numberOfPoints} register(s)");
                }
            });

            ushort[] registers = new ushort[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
            {
                registers[i] = GetUInt16(reply, 2 + i * 2);
            }

            return registers;
        }

        private static void PutUInt16(byte[] buffer, int index, ushort value)
        {
            buffer[index] = (byte)(value >> 8);
            buffer[index + 1] = (byte)value;
        }

        private static ushort GetUInt16(byte[] buffer, int index)
        {
            return (ushort)((buffer[index] << 8) | buffer[index + 1]);
        }

        public void Dispose()
        {
            // Transport stays set after this. In NModbus4, disposing the master also clears its
            // transport, so Transport reads null afterwards.
            Transport.Dispose();
        }
    }
}
