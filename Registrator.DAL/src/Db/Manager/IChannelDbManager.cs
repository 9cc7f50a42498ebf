using Jalmenex.Base;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Db.Manager
{
    /// <summary>
    /// Интерфейс менеджера БД конфигурации каналов
    /// </summary>
    public interface IChannelDbManager : IDbManager<ChannelConfData, IChannelConfData, int>
    {
        /// <summary>
        /// Получить конфигурацию канала
        /// </summary>
        /// <param name="number">Номер канала</param>
        /// <returns></returns>
        Result<IChannelConfData> GetByNumber(byte number);
        /// <summary>
        /// Установить значения уставок по идентификатору канала
        /// </summary>
        /// <param name="id">Идентификатор канала</param>
        /// <param name="alarmMinLevel">Минимальный уровень тревоги</param>
        /// <param name="alarmMaxLevel">Максимальный уровень тревоги</param>
        /// <param name="warningMinLevel">Минимальный уровень предупреждения</param>
        /// <param name="warningMaxLevel">Максимальный уровень предупреждения</param>
        /// <returns></returns>
        DALResult Set(int id, double alarmMinLevel, double alarmMaxLevel, double warningMinLevel, double warningMaxLevel);
        /// <summary>
        /// Установить значения уставок по номеру канала
        /// </summary>
        /// <param name="number">Номер канала</param>
        /// <param name="alarmMinLevel">Минимальный уровень тревоги</param>
        /// <param name="alarmMaxLevel">Максимальный уровень тревоги</param>
        /// <param name="warningMinLevel">Минимальный уровень предупреждения</param>
        /// <param name="warningMaxLevel">Максимальный уровень предупреждения</param>
        /// <returns></returns>
        DALResult SetByNumber(byte number, double alarmMinLevel, double alarmMaxLevel, double warningMinLevel, double warningMaxLevel);
        /// <summary>
        /// Сместить все значения по времени
        /// </summary>
        /// <param name="timeSpan">Смещение времени</param>
        /// <returns></returns>
        DALResult ShiftAllByTime(System.TimeSpan timeSpan);
        /// <summary>
        /// Установить статус для каналов на удаление по номеру
        /// </summary>
        /// <param name="number">Номер канала</param>
        /// <returns></returns>
        DALResult MarkForDeletionByNumber(byte number);
    }
}
