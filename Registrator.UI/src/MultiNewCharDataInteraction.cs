using System;
using System.Collections.Generic;
using Registrator.Core;
using Registrator.UI.Interactions;

namespace Registrator.UI
{
    /// <summary>
    /// The multi-channel twin of NewChartDataInteraction handed to the trend view: payloads are keyed
    /// by channel number. Exactly one of LiveChannelData, ActualChannelData or ArchiveChannelData is
    /// set, matching ChartState; the other two stay null.
    /// </summary>
    public class MultiNewCharDataInteraction
    {
        public LiveData LiveChannelData { get; }

        public Dictionary<byte, List<ChannelData>> ActualChannelData { get; }

        public ArchiveData ArchiveChannelData { get; }

        public ChartState ChartState { get; }

        public bool IsMaxMinYSetted { get; }

        public double MaxY { get; }

        public double MinY { get; }

        public long Start { get; }

        /// <summary>
        /// Live update with whole filtered lists; LiveData.IsFilter is true.
        /// </summary>
        public MultiNewCharDataInteraction(Dictionary<byte, List<ChannelData>> filterData, long start)
        {
            LiveChannelData = new LiveData(filterData);
            ChartState = ChartState.Live;
            Start = start;
        }

        /// <summary>
        /// Live update with one new point per channel; LiveData.IsFilter is false.
        /// </summary>
        public MultiNewCharDataInteraction(Dictionary<byte, ChannelData> newData, long start)
        {
            LiveChannelData = new LiveData(newData);
            ChartState = ChartState.Live;
            Start = start;
        }

        public MultiNewCharDataInteraction(Dictionary<byte, List<ChannelData>> filterData, bool isMaxMinYSetted, double minY, double maxY, long start)
            : this(filterData, start)
        {
            IsMaxMinYSetted = isMaxMinYSetted;
            MinY = minY;
            MaxY = maxY;
        }

        /// <summary>
        /// Current-value view; onlyFilter switches ChartState to Crop instead of Create, the payload
        /// is the same.
        /// </summary>
        public MultiNewCharDataInteraction(Dictionary<byte, List<ChannelData>> channelData, bool onlyFilter, long start)
        {
            ActualChannelData = channelData;
            ChartState = onlyFilter ? ChartState.Crop : ChartState.Create;
            Start = start;
        }

        public MultiNewCharDataInteraction(Dictionary<byte, List<ChannelData>> channelData, bool onlyFilter, bool isMaxMinYSetted, double minY, double maxY, long start)
            : this(channelData, onlyFilter, start)
        {
            IsMaxMinYSetted = isMaxMinYSetted;
            MinY = minY;
            MaxY = maxY;
        }

        /// <summary>
        /// Archive view over the range from start to end; Start keeps start.Ticks.
        /// </summary>
        public MultiNewCharDataInteraction(Dictionary<byte, List<ChannelData>> channelData, DateTime start, DateTime end)
        {
            ArchiveChannelData = new ArchiveData(channelData, start, end);
            ChartState = ChartState.Archive;
            Start = start.Ticks;
        }

        public MultiNewCharDataInteraction(Dictionary<byte, List<ChannelData>> channelData, DateTime start, DateTime end, bool isMaxMinYSetted, double minY, double maxY)
            : this(channelData, start, end)
        {
            IsMaxMinYSetted = isMaxMinYSetted;
            MinY = minY;
            MaxY = maxY;
        }

        /// <summary>
        /// Either one new point per channel or filtered lists, never both; IsFilter tells which.
        /// </summary>
        public class LiveData
        {
            public Dictionary<byte, ChannelData> NewData { get; }

            public Dictionary<byte, List<ChannelData>> FilterData { get; }

            public bool IsFilter { get; }

            public LiveData(Dictionary<byte, ChannelData> newData)
            {
                NewData = newData;
                IsFilter = false;
            }

            public LiveData(Dictionary<byte, List<ChannelData>> filterData)
            {
                FilterData = filterData;
                IsFilter = true;
            }
        }

        public class ArchiveData
        {
            public Dictionary<byte, List<ChannelData>> ChannelData { get; }

            public DateTime Start { get; }

            public DateTime End { get; }

            public ArchiveData(Dictionary<byte, List<ChannelData>> channelData, DateTime start, DateTime end)
            {
                ChannelData = channelData;
                Start = start;
                End = end;
            }
        }
    }
}
