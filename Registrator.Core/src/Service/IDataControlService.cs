using System;

namespace Registrator.Core.Service
{
    /// <summary>
    /// `ShiftByTime` moves the stored timestamps, for example after the clock is changed.
    /// </summary>
    public interface IDataControlService
    {
        /// <summary>
        /// сместить данные в базе по времени.
        /// </summary>      
        void ShiftByTime(TimeSpan span);

        /// <summary>
        /// Сбросить данные.
        /// </summary>
        void RemoveAllData();

        /// <summary>
        /// Сбросить данные без событий.
        /// </summary>
        void RemoveAllDataWithoutEvents();
    }
}
