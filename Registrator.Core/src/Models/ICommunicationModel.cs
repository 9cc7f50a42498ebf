using static Registrator.Core.Communication.IModbusProvider;
using Registrator.Core.Models.LowLevelModels;
using Registrator.Core.Communication;

namespace Registrator.Core.Models {
    /// <summary>
    /// This pairs a device configuration with the register to access on that device.
    /// </summary>
    public interface ICommunicationModel {
        // конфигурация устройствства (режим опроса, количество попыток)
        DeviceConfig DeviceConfig { get; }
        // регистр доступ к которому надо осуществить
        ModbusParameter Register { get;}
    }
}
