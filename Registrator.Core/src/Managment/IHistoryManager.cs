using Jalmenex.Base;
using Registrator.Core.EventLog;
using Registrator.Core.Models;
using Registrator.Core.Models.TemplateModels;
using Registrator.DAL;
using Registrator.DAL.Db.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Registrator.Core.Managment
{
    /// <summary>
    /// Reads archived channel data over a time period, with progress reporting and cancellation.
    /// </summary>
    public interface IHistoryManager
    {
        /// <summary>
        /// Получить данные по каналу
        /// </summary>
        /// <param name="channelNumber">Номер канала</param>
        /// <param name="startTime">Начальное время</param>
        /// <param name="endTime">Конечное время</param>
        Task<ArchiveDataResult<HistoryData>> GetData(IProgress<int> progress, byte channelNumber, DateTime startTime, DateTime endTime, System.Threading.CancellationToken token);

        /// <summary>
        /// Получить данные по всем каналам
        /// </summary>
        /// <param name="channelsNumbers">Номера каналов</param>
        /// <param name="startTime">Начальное время</param>
        /// <param name="endTime">Конечное время</param>
        Task<ArchiveDataResult<Dictionary<byte, HistoryData>>> GetData(IProgress<int> progress, IReadOnlyList<byte> channelsNumbers, DateTime startTime, DateTime endTime, System.Threading.CancellationToken token);

        /// <summary>
        /// This overload takes no channel list, so it reads every channel.
        /// </summary>
        Task<ArchiveDataResult<Dictionary<byte, HistoryData>>> GetData(IProgress<int> progress, DateTime startTime, DateTime endTime, System.Threading.CancellationToken token);

        /// <summary>
        /// Trims the list in place to at most `maxCount` entries.
        /// </summary>
        void FilterList(int maxCount, List<ChannelData> data);

        /// <summary>
        /// Формируем данные для аварии и предупреждения.
        /// </summary>
        /// <param name="actualChannelData">модель канала.</param>
        /// <param name="startTime">Начальное время</param>
        /// <param name="endTime">Конечное время</param>
        Task<List<ConfigData>> GetAlarmWarningData(IChannelConfData actualChannelData, DateTime startTime, DateTime endTime);

        /// <summary>
        /// Each bound is a separate `Result`, so any one of them can fail while the others succeed,
        /// for example on empty data.
        /// </summary>
        Task<(Result<double> MinP, Result<double> MaxP, Result<double> MinV, Result<double> MaxV)> CalculateMinMax(
            IReadOnlyList<ChannelData> data, int precision);
    }
}
