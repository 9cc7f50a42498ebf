using Jalmenex.Base;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Db.Manager
{
    /// <summary>
    /// Интерфейс менеджера БД конфигурации получаемых данных 
    /// </summary>
    public interface IDataConfDbManager : IBaseDataDbManager<ChannelDataConfData, IChannelDataConfData>
    {
        /// <summary>
        /// Добавить конфигурацию данных
        /// </summary>        
        /// <param name="channelId">Идентификатор в базе канала</param>
        /// <param name="alarmMin">Значение тревоги минимум</param>
        /// <param name="alarmMax">Значение тревоги максимум</param>
        /// <param name="warningMin">Значение предупреждения минимум</param>
        /// <param name="warningMax">Значение предупреждения максимум</param>
        /// <param name="enableAlarmWarning">Режим срабатывания тревоги и предупреждения</param>
        /// <returns></returns>
        Result<long> Add(byte channelId, double alarmMin, double alarmMax, double warningMin, double warningMax, byte enableAlarmWarning = 0);

        /// <summary>
        /// Добавить конфигурацию данных
        /// </summary>
        /// <param name="dateTime">Дата и время в UTCTicks</param>
        /// <param name="channelId">Идентификатор в базе канала</param>
        /// <param name="alarmMin">Значение тревоги минимум</param>
        /// <param name="alarmMax">Значение тревоги максимум</param>
        /// <param name="warningMin">Значение предупреждения минимум</param>
        /// <param name="warningMax">Значение предупреждения максимум</param>
        /// <param name="enableAlarmWarning">Режим срабатывания тревоги и предупреждения</param>
        /// <returns></returns>
        Result<long> Add(byte channelId, long dateTime, double alarmMin, double alarmMax, double warningMin, double warningMax, byte enableAlarmWarning = 0);
    }
    
}
