/*
 * Moves single values between a Modbus device and the ModbusParameter objects that describe them,
 * through an NModbus master passed in on each call. Reads choose a register count from the
 * parameter's data type and store the raw registers on the parameter. Writes turn a bool, raw
 * bytes or ready registers into registers, with ModbusDataConverter and the parameter's byte and
 * register order where bytes or bits are involved, and send them with a multiple-register write.
 * Each read or write method sets the master's transport options before it talks to the device.
 * Exceptions are caught and returned as a Result code, so callers must check the Result instead of
 * expecting a throw.
 */
using Modbus.Device;
using Modbus.IO;
using Jalmenex.Base;
using Registrator.Core.Common;
using System;
using System.Collections;
using System.Linq;
using System.Net.Sockets;
using Microsoft.AppCenter.Crashes;

namespace Registrator.Core.Communication
{
    /// <summary>
    /// Reads and writes ModbusParameter values through an NModbus master. Each call records its
    /// outcome on the parameter (IsError, ErrorCode, TimeStamp) and returns a Result with code 255
    /// for socket errors, 252 for slave exceptions and 1 for anything else.
    /// </summary>
    public class ModbusProvider : IModbusProvider
    {
        private ModbusIpMaster master;
        private TcpClient client;
        private string ip;
        private int port;
        
        /// <summary>
        /// Only stores the connection settings and opens nothing. The read and write methods take
        /// the master as an argument and do not build it from these fields.
        /// </summary>
        public bool Init(TcpClient client, string ip, uint port)
        {
            this.ip = ip;
            this.port = (int)port;

            try
            {
                this.client = client;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Init(IStreamResource stream)
        {

        }

        /// <summary>
        /// The register count depends on the data type: 1 for 8 and 16 bit types, 2 for 32 bit
        /// types, 4 for Double64. Values keeps the raw registers for ModbusParameter.Convert.
        /// </summary>
        public Result<bool> ReadData(ModbusMaster master, byte slaveAddress, ModbusParameter parameter)
        {
            Result<bool> result;
            // One register is the fallback for data types the switch below does not list.
            ushort regsToRead = 1;

            try
            {
                // Reads allow two retries, while the write methods set none and use a 2000 ms read
                // timeout.
                master.Transport.Retries = 2;

                switch (parameter.DataType)
                {
                    // Modbus registers are 16 bit, so even an 8 bit value needs a whole register.
                    case DataType.Uint8:
                        regsToRead = 1;
                        break;
                    case DataType.Uint16:
                        regsToRead = 1;
                        break;
                    case DataType.Int16:
                        regsToRead = 1;
                        break;
                    case DataType.Uint32:
                        regsToRead = 2;
                        break;
                    case DataType.Int32:
                        regsToRead = 2;
                        break;
                    case DataType.Float32:
                        regsToRead = 2;
                        break;
                    case DataType.Double64:
                        regsToRead = 4;
                        break;
                    // Unknown types keep the default of one register.
                    default:
                        break;
                }

                switch (parameter.ReadFunction)
                {
                    case ModbusReadFunction.ReadHoldingRegisters:
                        {
                            ushort[] data = master.ReadHoldingRegisters(slaveAddress, parameter.Address, regsToRead);

                            // Values is replaced with the registers exactly as received, with no
                            // byte or register reordering applied at this point.
                            parameter.Values = data;

                            break;
                        }
                    case ModbusReadFunction.ReadInputRegisters:
                        {
                            ushort[] data = master.ReadInputRegisters(slaveAddress, parameter.Address, regsToRead);
                            parameter.Values = data;
                            break;
                        }
                    // With no read function, Values stays unchanged but the parameter is still
                    // marked successful with a fresh time stamp.
                    case ModbusReadFunction.None:
                        break;
                    default:
                        break;
                }

                // IsError is cleared but ErrorCode is left alone, so after a recovery ErrorCode
                // can still hold the earlier failure's code. Check IsError first.
                parameter.IsError = false;
                parameter.TimeStamp = DateTime.Now;
                result = new Result<bool>(true);
            }
            catch (SocketException ex)
            {
                result = new Result<bool>(255, ex.Message);

                // TimeStamp is set on failure as well, so it marks the last attempt rather than
                // the last successful read.
                parameter.TimeStamp = DateTime.Now;
                parameter.ErrorCode = CommunicationErrors.ConnectionError;
                parameter.IsError = true;
            }
            catch (Modbus.SlaveException ex)
            {
                result = new Result<bool>(252, ex.Message);
                parameter.TimeStamp = DateTime.Now;
                parameter.ErrorCode = CommunicationErrors.ModbusSlaveException;
                parameter.IsError = true;
            }
            catch (Exception ex)
            {
                result = new Result<bool>(1, ex.Message);
                parameter.TimeStamp = DateTime.Now;
                parameter.ErrorCode = CommunicationErrors.Undefined;
                parameter.IsError = true;

                // A timeout is reported as a connection error and is not sent to crash tracking,
                // so routine link drops do not flood the reports. It is detected by its message
                // text.
                if (ex.Message.Contains("read timeout"))
                {
                    parameter.ErrorCode = CommunicationErrors.ConnectionError;
                }
                else
                {
                    Crashes.TrackError(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Writes a bool as a single 16 bit word, 0 or 1.
        /// </summary>
        [Obsolete]
        public Result<bool> WriteData(ModbusMaster master, byte slaveAddress, ModbusParameter parameter, bool value)
        {
            Result<bool> result;
            try
            {
                // These settings stay on the master's transport after the call returns. A later
                // ReadData on the same master changes only Retries, so it keeps the 2000 ms
                // timeout.
                master.Transport.ReadTimeout = 2000;
                master.Transport.Retries = 0;
                switch (parameter.DataType)
                {
                    case DataType.Uint8:
                        break;
                    case DataType.Uint16:
                        break;
                    case DataType.Uint32:
                        break;
                    case DataType.Int16:
                        break;
                    case DataType.Int32:
                        break;
                    case DataType.Float32:
                        break;
                    case DataType.Double64:
                        break;
                    default:
                        break;
                }
                // Convert.ToInt16(true) is 1, so the little endian bytes are [1, 0], giving the
                // register 0x0001.
                byte[] valueBytes = BitConverter.GetBytes((Convert.ToInt16(value)));
                var valueToWrite = ModbusDataConverter.ToUInt16Array(valueBytes,
                    MiscUtil.Conversion.Endianness.LittleEndian,
                    MiscUtil.Conversion.Endianness.LittleEndian);

                // Swaps the bytes inside each register first, then reverses the register order if
                // needed.
                if (parameter.BytesOrder == MiscUtil.Conversion.Endianness.LittleEndian)
                {
                    valueToWrite.SwapBytesInArray();
                }

                if (parameter.RegistersOrder == MiscUtil.Conversion.Endianness.LittleEndian)
                {
                    Array.Reverse(valueToWrite);
                }

                // Values is assigned only after WriteMultipleRegisters returns, so a write that
                // throws leaves the previous Values in place.
                void write()
                {
                    master.WriteMultipleRegisters(slaveAddress, parameter.Address, valueToWrite);
                    parameter.Values = valueToWrite;
                }

                // Only the multiple-register function sends data here; the single-register case
                // writes nothing.
                switch (parameter.WriteFunction)
                {
                    case ModbusWriteFunction.None:
                        break;
                    case ModbusWriteFunction.WriteSingleHoldingRegisters:
                        break;
                    case ModbusWriteFunction.WriteMultipleHoldingRegisters:
                        write();
                        break;
                    default:
                        break;
                }

                parameter.IsError = false;
                parameter.TimeStamp = DateTime.Now;
                result = new Result<bool>(true);
            }
            catch (SocketException ex)
            {
                // On a failed write, ErrorCode and TimeStamp are updated while IsError keeps
                // whatever value it had before the call.
                result = new Result<bool>(255, ex.Message);
                parameter.TimeStamp = DateTime.Now;
                parameter.ErrorCode = CommunicationErrors.ConnectionError;
            }
            catch (Modbus.SlaveException ex)
            {
                result = new Result<bool>(252, ex.Message);
                parameter.TimeStamp = DateTime.Now;
                parameter.ErrorCode = CommunicationErrors.ModbusSlaveException;
            }
            catch (Exception ex)
            {
                result = new Result<bool>(1, ex.Message);
                parameter.TimeStamp = DateTime.Now;
                parameter.ErrorCode = CommunicationErrors.Undefined;
                Crashes.TrackError(ex);
            }

            return result;
        }

        /// <summary>
        /// Sets one bit within the registers in oldData and writes all of them back. The other bits
        /// are kept from oldData, so it should hold the device's current contents.
        /// </summary>
        public Result<bool> WriteBit(ModbusMaster master, byte slaveAddress, ModbusParameter parameter, ushort[] oldData, bool value)
        {
            Result<bool> result;
            try
            {
                master.Transport.ReadTimeout = 2000;
                // With no retries, a write that times out or fails is not sent again by the
                // transport. The failure comes straight back as a Result.
                master.Transport.Retries = 0;

                // Copying into a new array leaves the caller's oldData untouched.
                ushort[] valuesToWrite = new ushort[oldData.Length];
                void write()
                {
                    master.WriteMultipleRegisters(slaveAddress, parameter.Address, valuesToWrite);
                    parameter.Values = valuesToWrite;
                }

                // Every register from oldData is written back, so the written range is
                // oldData.Length registers starting at parameter.Address.
                Array.Copy(oldData, 0, valuesToWrite, 0, valuesToWrite.Length);
                // Bits are numbered over the ordered byte array, where bit 0 is the lowest bit of
                // byte 0. Example: with BitmaskNumber 9 and the bytes [0x00, 0x00], setting the
                // bit gives [0x00, 0x02].
                byte[] bytes = valuesToWrite.ToByteArray(parameter.BytesOrder, parameter.RegistersOrder);
                BitArray bits = new BitArray(bytes);
                // A BitmaskNumber at or past the bit count (16 per register) makes Set throw. That
                // ends in the general catch with code 1, and an empty oldData fails this way for
                // any bit.
                bits.Set(parameter.BitmaskNumber, value);
                bits.CopyTo(bytes, 0);
                // Converting back with the same two orders undoes ToByteArray, so only the chosen
                // bit changes. Example with both orders big endian and one register 0x0000:
                // setting bit 8 gives the bytes [0x00, 0x01]. Reversing them gives [0x01, 0x00],
                // swapping the pair gives [0x00, 0x01], and that reads as the register 0x0100.
                valuesToWrite = ModbusDataConverter.ToUInt16Array(bytes, parameter.BytesOrder, parameter.RegistersOrder);

                // Both write functions send the registers with a multiple-register write.
                switch (parameter.WriteFunction)
                {
                    case ModbusWriteFunction.WriteSingleHoldingRegisters:
                        write();
                        break;
                    case ModbusWriteFunction.WriteMultipleHoldingRegisters:
                        write();
                        break;
                    case ModbusWriteFunction.None:
                        break;
                    default:
                        break;
                }

                parameter.IsError = false;
                parameter.TimeStamp = DateTime.Now;
                result = new Result<bool>(true);
            }
            catch (SocketException ex)
            {
                result = new Result<bool>(255, ex.Message);
                parameter.TimeStamp = DateTime.Now;
                parameter.ErrorCode = CommunicationErrors.ConnectionError;
            }
            catch (Modbus.SlaveException ex)
            {
                result = new Result<bool>(252, ex.Message);
                parameter.TimeStamp = DateTime.Now;
                parameter.ErrorCode = CommunicationErrors.ModbusSlaveException;
            }
            catch (Exception ex)
            {
                result = new Result<bool>(1, ex.Message);
                parameter.TimeStamp = DateTime.Now;
                parameter.ErrorCode = CommunicationErrors.Undefined;
                Crashes.TrackError(ex);
            }

            return result;
        }

        /// <summary>
        /// Turns raw value bytes into registers using the parameter's byte and register order, then
        /// writes them.
        /// </summary>
        public Result<bool> WriteData(ModbusMaster master, byte slaveAddress, ModbusParameter parameter, byte[] bytesToWrite)
        {
            Result<bool> result;
            try
            {
                master.Transport.ReadTimeout = 2000;
                master.Transport.Retries = 0;
                // bytesToWrite is expected in little endian order, as BitConverter.GetBytes gives
                // on a little endian host. Example: 1.0f is [0x00, 0x00, 0x80, 0x3F]. With both
                // orders big endian it is reversed to [0x3F, 0x80, 0x00, 0x00], then each pair is
                // swapped, giving the registers 0x3F80, 0x0000 with the high word first.
                var valuesToWrite = ModbusDataConverter.ToUInt16Array(bytesToWrite,
                    parameter.BytesOrder,
                    parameter.RegistersOrder);

                void write()
                {
                    master.WriteMultipleRegisters(slaveAddress, parameter.Address, valuesToWrite);
                    parameter.Values = valuesToWrite;
                }

                switch (parameter.WriteFunction)
                {
                    case ModbusWriteFunction.WriteSingleHoldingRegisters:
                        write();
                        break;
                    case ModbusWriteFunction.WriteMultipleHoldingRegisters:
                        write();
                        break;
                    // With no write function nothing is sent, yet the call still reports success
                    // and refreshes TimeStamp.
                    case ModbusWriteFunction.None:
                        break;
                    default:
                        break;
                }

                parameter.IsError = false;
                parameter.TimeStamp = DateTime.Now;
                result = new Result<bool>(true);
            }
            catch (SocketException ex)
            {
                result = new Result<bool>(255, ex.Message);
                parameter.TimeStamp = DateTime.Now;
                parameter.ErrorCode = CommunicationErrors.ConnectionError;
            }
            catch (Modbus.SlaveException ex)
            {
                result = new Result<bool>(252, ex.Message);
                parameter.TimeStamp = DateTime.Now;
                parameter.ErrorCode = CommunicationErrors.ModbusSlaveException;
            }
            catch (Exception ex)
            {
                result = new Result<bool>(1, ex.Message);
                parameter.TimeStamp = DateTime.Now;
                parameter.ErrorCode = CommunicationErrors.Undefined;
                Crashes.TrackError(ex);
            }

            return result;
        }

        /// <summary>
        /// Sends the registers exactly as given, with no reordering.
        /// </summary>
        public Result<bool> WriteData(ModbusMaster master, byte slaveAddress, ModbusParameter parameter, ushort[] valuesToWrite)
        {
            // The local write is declared before the try but is only called inside it, so
            // exceptions from the master still reach the catch blocks below.
            void write()
            {
                master.WriteMultipleRegisters(slaveAddress, parameter.Address, valuesToWrite);
                parameter.Values = valuesToWrite;
            }

            Result<bool> result;
            try
            {
                master.Transport.ReadTimeout = 2000;
                master.Transport.Retries = 0;

                // The single and multiple register write functions behave the same here. Both send
                // every element of valuesToWrite in one multiple-register request starting at
                // parameter.Address.
                switch (parameter.WriteFunction)
                {
                    case ModbusWriteFunction.WriteSingleHoldingRegisters:
                        write();
                        break;
                    case ModbusWriteFunction.WriteMultipleHoldingRegisters:
                        write();
                        break;
                    case ModbusWriteFunction.None:
                        break;
                    default:
                        break;
                }

                parameter.IsError = false;
                parameter.TimeStamp = DateTime.Now;
                result = new Result<bool>(true);
            }
            catch (SocketException ex)
            {
                result = new Result<bool>(255, ex.Message);
                parameter.TimeStamp = DateTime.Now;
                parameter.ErrorCode = CommunicationErrors.ConnectionError;
            }
            catch (Modbus.SlaveException ex)
            {
                result = new Result<bool>(252, ex.Message);
                parameter.TimeStamp = DateTime.Now;
                parameter.ErrorCode = CommunicationErrors.ModbusSlaveException;
            }
            catch (Exception ex)
            {
                // Unlike ReadData, a timeout is not told apart from other errors here. It gets
                // ErrorCode Undefined and is sent to crash tracking.
                result = new Result<bool>(1, ex.Message);
                parameter.TimeStamp = DateTime.Now;
                parameter.ErrorCode = CommunicationErrors.Undefined;
                Crashes.TrackError(ex);
            }

            return result;
        }
    }
}
