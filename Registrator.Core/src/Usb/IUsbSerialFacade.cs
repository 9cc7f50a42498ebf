using System.Collections.Generic;
using System.Threading.Tasks;
using Modbus.IO;
using Registrator.Core.Models.Managment;

namespace Registrator.Core.Usb
{
    /// <summary>
    /// Фасад управления
    /// </summary>
    public interface IUsbSerialFacade
    {
        /// <summary>
        /// Перечислить доступные USB-SERIAL устройства
        /// </summary>
        Task<IList<int>> GetConnectedDevices();

        /// <summary>
        /// Opens a serial stream for the given device id. The stream can be passed to
        /// `IModbusProvider.Init`.
        /// </summary>
        Task<IStreamResource> CreatePortStream(int id, int baudRate, SerialSetup serialSetup);
    }
}
