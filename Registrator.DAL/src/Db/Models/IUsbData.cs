using System;
using Jalmenex.Base.Db;

namespace Registrator.DAL.Db.Models
{
    /// <summary>
    /// Интерфейс для данных USB устройства
    /// </summary>
    public interface IUsbData : IBaseData<int>, IEquatable<IUsbData>, IBaseDbData<IUsbData, int>
    {
        /// <summary>
        /// Метка USB устройства
        /// </summary>
        string Uuid { get; }

        /// <summary>
        /// Имя производителя USB устройства
        /// </summary>
        string ManufactureName { get; }

        /// <summary>
        /// Имя USB устройства
        /// </summary>
        string ProductName { get; }
    }
}
