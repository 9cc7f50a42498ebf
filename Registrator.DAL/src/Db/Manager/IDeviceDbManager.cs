using Registrator.DAL.Db.Models;
using System;

namespace Registrator.DAL.Db.Manager
{
    /// <summary>
    /// Интерфейс менеджера БД конфигурации устройства
    /// </summary>
    public interface IDeviceDbManager : IDbManager<DeviceConfData, IDeviceConfData, int>
    {
        /// <summary>
        /// Сместить все значения по времени
        /// </summary>
        /// <param name="timeSpan">Смещение времени</param>
        /// <returns></returns>
        Jalmenex.Base.Result<int> ShiftAllByTime(TimeSpan timeSpan);
    }
}
