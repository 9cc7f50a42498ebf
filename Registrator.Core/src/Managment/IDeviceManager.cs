using Jalmenex.Base;
using Registrator.Core.Models.LowLevelModels;
using Registrator.Core.Models.Managment;
using System;
using System.Collections.Generic;

namespace Registrator.Core.Managment
{ 
    /// <summary>
    /// This interface performs device CRUD. `DeleteDevice` can fail with `DeviceIsUsed` when
    /// channels still reference the device, as `CheckDeviceIsUsed` reports.
    /// </summary>
    public interface IDeviceManager
    {
        /// <summary>
        /// Добавить устройство.
        /// </summary>
        Result<int, DeviceError> AddDevice(AddDeviceForm form, DeviceFilter deviceType);

        /// <summary>
        /// Редактирование устройства.
        /// </summary>
        Result<int, DeviceError> EditDevice(EditDeviceForm form, DeviceFilter deviceType);

        /// <summary>
        /// Удалить устройство.
        /// </summary>
        Result<int, DeviceError> DeleteDevice(int id);

        /// <summary>
        /// Получить устройство.
        /// </summary>
        Result<DeviceConfig, DeviceError> GetDevice(int id);

        /// <summary>
        /// Получить устройства определенного типа.
        /// </summary>
        Result<IEnumerable<DeviceConfig>, DeviceError> GetDevices(DeviceFilter deviceType);

        /// <summary>
        /// Проверка устройства на использование.
        /// </summary>
        /// <param name="deviceId">Id устройства.</param>
        Result<IReadOnlyList<int>> CheckDeviceIsUsed(int deviceId);

        /// <summary>
        /// Raised when the device configuration changes.
        /// </summary>
        event EventHandler ConfigUpdated;
    }
}
