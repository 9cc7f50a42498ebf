using Jalmenex.Base.Db;

namespace Registrator.DAL.Db.Models
{
    /// <summary>
    /// Интерфейс конфигурационных данных устройств
    /// </summary>
    public interface IDeviceConfData : IBaseData<int>, IEquatable<IDeviceConfData>, IBaseDbData<IDeviceConfData, int>
    {
        /// <summary>
        /// Имя устройства
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Адрес устройства
        /// </summary>
        int Address { get; }
        /// <summary>
        /// TCP-адрес устройства
        /// </summary>
        string TcpAddress { get; }
        /// <summary>
        /// TCP-порт устройства
        /// </summary>
        int TcpPort { get; }
        /// <summary>
        /// Скорость порта устройства
        /// </summary>
        int SerialSpeed { get; }
        /// <summary>
        /// Настройки порта устройства
        /// </summary>
        int SerialSetup { get; }
        /// <summary>
        /// Таймаут чтения данных по COM-порту
        /// </summary>
        int ReadTimeout { get; }
        /// <summary>
        /// Таймаут записи данных по COM-порту
        /// </summary>
        int WriteTimeout { get; }
        /// <summary>
        /// Протокол передачи данных устройства
        /// </summary>
        int Protocol { get; }
        /// <summary>
        /// Интерфейс передачи данных устройства
        /// </summary>
        int Interface { get; }
        /// <summary>
        /// Код шаблона графического отображения устройства
        /// </summary>
        string TemplateCode { get; }
        /// <summary>
        /// Разрешение пакетного режима чтения для устройства
        /// </summary>
        bool AllowPacketRead { get; }
        /// <summary>
        /// Дата и время создания устройства
        /// </summary>
        long CreateDateTime { get; }
        /// <summary>
        /// Признак находится ли запись на удаление
        /// </summary>
        bool MarkForDeletion { get; }
        /// <summary>
        /// Дата и время удаления
        /// </summary>
        long DeleteDateTime { get; }
    }
}
