namespace Registrator.DAL.Db.Models
{
    /// <summary>
    /// Интерфейс информации об устройстве
    /// </summary>
    public interface IRegistratorInfo
    {
        /// <summary>
        /// Дата и время
        /// </summary>
        long DateTime { get; set; }
        /// <summary>
        /// Серийный номер устройства
        /// </summary>
        string SerialNumber { get; }
        /// <summary>
        /// MAC-адрес устройства
        /// </summary>
        string Mac { get; }
        /// <summary>
        /// Версия устройства
        /// </summary>
        string Version { get; }
        /// <summary>
        /// Имя устройства
        /// </summary>
        string DeviceName { get; }
    }
}
