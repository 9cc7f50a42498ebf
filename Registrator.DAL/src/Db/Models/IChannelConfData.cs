using Jalmenex.Base.Db;

namespace Registrator.DAL.Db.Models
{
    /// <summary>
    /// Интерфейс конфигурационных данных канала
    /// </summary>
    public interface IChannelConfData : IBaseData<int>, IEquatable<IChannelConfData>, IBaseDbData<IChannelConfData, int>
    {
        /// <summary>
        /// Номер канала
        /// </summary>
        int Number { get; }
        /// <summary>
        /// Имя канала
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Идентификатор устройства канала
        /// </summary>
        int DeviceId { get; }
        /// <summary>
        /// Тип физического параметра канала
        /// </summary>
        string MeasureType { get; }
        /// <summary>
        /// Кодовое обозначение физического параметра канала
        /// </summary>
        string ParamCode { get; }
        /// <summary>
        /// Цвет обозначения канала
        /// </summary>
        string Color { get; }
        /// <summary>
        /// Происходит запись данных канала
        /// </summary>
        bool IsRecord { get; }
        /// <summary>
        /// Дата и время создания канала
        /// </summary>
        long CreateDateTime { get; }
        /// <summary>
        /// Верхний уровень тревоги
        /// </summary>
        double AlarmMaxLevel { get; }
        /// <summary>
        /// Нижний уровень тревоги
        /// </summary>
        double AlarmMinLevel { get; }
        /// <summary>
        /// Верхний уровень предупреждения
        /// </summary>
        double WarningMaxLevel { get; }
        /// <summary>
        /// Нижний уровень предупреждения
        /// </summary>
        double WarningMinLevel { get; }
        /// <summary>
        /// Сигнализация при обоих или только при одном значении (0 - при обоих, 1 - при одном)
        /// </summary>
        byte EnableAlarmWarning { get; }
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
