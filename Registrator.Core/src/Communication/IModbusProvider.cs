using Modbus.Device;
using Modbus.IO;
using Jalmenex.Base;
using System;
using System.Net.Sockets;
using Registrator.Core.Common;

namespace Registrator.Core.Communication {
    /// <summary>
    /// One instance is set up either over a serial stream or over TCP. The two `Init` overloads
    /// cover these two cases.
    /// </summary>
    public interface IModbusProvider {    
        /// <summary>
        /// Установка провайдера на последовательных интерфейсах.
        /// </summary>
        void Init(IStreamResource streamResource);

        /// <summary>
        /// Установка провайдера на сетевых интерфейсах.
        /// </summary>
        bool Init(TcpClient client, string ip, UInt32 port);

        /// <summary>
        /// Прочитать значения.
        /// </summary>
        Result<bool> ReadData(ModbusMaster master,  byte slaveAddress, ModbusParameter parameter);

        /// <summary>
        /// Записать значение.
        /// </summary>
        Result<bool> WriteData(ModbusMaster master,  byte slaveAddress, ModbusParameter parameter, bool value);

        /// <summary>
        /// Записать значения.
        /// </summary>
        Result<bool> WriteData(ModbusMaster master, byte slaveAddress, ModbusParameter parameter, byte[] bytesToWrite);

      /// <summary>
      /// Записать значения.
      /// </summary>
        Result<bool> WriteData(ModbusMaster master,  byte slaveAddress, ModbusParameter parameter, ushort[] valuesToWrite);
  }
}
