namespace Registrator.DAL.Db.Models
{
    /// <summary>
    /// Интерфесйс данных конфигурации данных
    /// </summary>
    public interface IChannelDataConfData : IBaseDataItem<long>, IEquatable<IChannelDataConfData>, IBaseDbData<IChannelDataConfData, long>
    {
        /// <summary>
        /// Идентификатор канала
        /// </summary>
        byte ChannelId { get; }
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
    }
}
