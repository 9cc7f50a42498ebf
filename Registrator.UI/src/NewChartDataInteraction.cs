/*
 * Carries one chart update for a channel in one of four modes: Live, Actual, Filter or Archive.
 * Each base constructor fills exactly one payload object (LiveData, ActualData or ArchiveData) and
 * sets ChartState to match; the other two payloads stay null. So readers should branch on
 * ChartState before touching a payload. The constructors with extra arguments chain to a base one
 * and then add fixed Y-axis bounds. All properties are read-only after construction, and lists are
 * kept by reference, not copied.
 */
using System;
using System.Collections.Generic;
using Registrator.Core;
using Registrator.Core.Models;
using Registrator.UI.Interactions;

namespace Registrator.UI
{
    public class NewChartDataInteraction
    {
        public Registrator.UI.NewChartDataInteraction.LiveData LiveDataChannel { get; }

        public Registrator.UI.NewChartDataInteraction.ActualData ActualDataChannel { get; }

        public Registrator.UI.NewChartDataInteraction.ArchiveData ArchiveDataChannel { get; }

        public ChartState ChartState { get; }

        public Channel Channel { get; }

        /// <summary>
        /// MinY and MaxY carry meaning only when this is true. A constructor without bounds leaves
        /// the flag false and both values at 0.
        /// </summary>
        public bool IsMaxMinYSetted { get; }

        public double MaxY { get; }

        public double MinY { get; }

        /// <summary>
        /// The archive constructors store start.Ticks here; the others store the long they are
        /// given, unchanged.
        /// </summary>
        public long Start { get; }

        /// <summary>
        /// Live update with a single new sample. The LiveData it builds has isFilter false.
        /// </summary>
        public NewChartDataInteraction(Channel channel, ChannelData newChannelData, ConfigData newConfigData, long start)
        {
          this.LiveDataChannel = new Registrator.UI.NewChartDataInteraction.LiveData(newChannelData, newConfigData, start);
          this.ChartState = ChartState.Live;
          this.Channel = channel;
          this.Start = start;
        }

        /// <summary>
        /// Runs the base constructor first, so the payload and ChartState are already set before
        /// the bounds are added.
        /// </summary>
        public NewChartDataInteraction(
          Channel channel,
          ChannelData newChannelData,
          ConfigData newConfigData,
          bool isMaxMinYSetted,
          double minY,
          double maxY, long start)
          : this(channel, newChannelData, newConfigData, start)
        {
          this.IsMaxMinYSetted = isMaxMinYSetted;
          this.MinY = minY;
          this.MaxY = maxY;
        }

        /// <summary>
        /// Live update with lists. The LiveData it builds has isFilter true and leaves its
        /// single-sample properties null.
        /// </summary>
        public NewChartDataInteraction(
          Channel channel,
          List<ChannelData> channelData,
          List<ConfigData> configData, long start)
        {
          this.LiveDataChannel = new Registrator.UI.NewChartDataInteraction.LiveData(channelData, configData, start);
          this.ChartState = ChartState.Live;
          this.Channel = channel;
          this.Start = start;
        }

        public NewChartDataInteraction(
          Channel channel,
          List<ChannelData> channelData,
          List<ConfigData> configData,
          bool isMaxMinYSetted,
          double minY,
          double maxY, long start)
          : this(channel, channelData, configData, start)
        {
          this.IsMaxMinYSetted = isMaxMinYSetted;
          this.MinY = minY;
          this.MaxY = maxY;
        }

        /// <summary>
        /// Archive update. The end time is kept only inside ArchiveData; the outer Start holds the
        /// start's ticks.
        /// </summary>
        public NewChartDataInteraction(
          Channel channel,
          List<ChannelData> channelData,
          List<ConfigData> configData,
          DateTime start,
          DateTime end)
        {
          this.ArchiveDataChannel = new Registrator.UI.NewChartDataInteraction.ArchiveData(channelData, configData, start, end);
          this.ChartState = ChartState.Archive;
          this.Channel = channel;
          this.Start = start.Ticks;
        }

        public NewChartDataInteraction(
          Channel channel,
          List<ChannelData> channelData,
          List<ConfigData> configData,
          DateTime start,
          DateTime end,
          bool isMaxMinYSetted,
          double minY,
          double maxY)
          : this(channel, channelData, configData, start, end)
        {
          this.IsMaxMinYSetted = isMaxMinYSetted;
          this.MinY = minY;
          this.MaxY = maxY;
        }

        /// <summary>
        /// Actual and Filter share the ActualData payload and differ only in ChartState, which
        /// onlyFilter selects. For example, passing onlyFilter true gives ChartState.Filter.
        /// </summary>
        public NewChartDataInteraction(
          Channel channel,
          List<ChannelData> channelData,
          List<ConfigData> configData,
          bool onlyFilter, long start)
        {
          // ActualData holds no start time, so here the start lives only in the outer Start
          // property.
          this.ActualDataChannel = new Registrator.UI.NewChartDataInteraction.ActualData(channelData, configData);
          this.ChartState = onlyFilter ? ChartState.Filter : ChartState.Actual;
          this.Channel = channel;
          this.Start = start;
        }

        public NewChartDataInteraction(
          Channel channel,
          List<ChannelData> channelData,
          List<ConfigData> configData,
          bool onlyFilter,
          bool isMaxMinYSetted,
          double minY,
          double maxY, long start)
          : this(channel, channelData, configData, onlyFilter, start)
        {
          this.IsMaxMinYSetted = isMaxMinYSetted;
          this.MinY = minY;
          this.MaxY = maxY;
        }

        /// <summary>
        /// Holds one of two shapes, which isFilter tells apart. When isFilter is false,
        /// NewChannelData and NewConfigData are set and the Filter lists are null; when it is true,
        /// the reverse holds.
        /// </summary>
        public class LiveData
        {
            public long Start { get; }

            public ChannelData NewChannelData { get; }

            public ConfigData NewConfigData { get; }

            public List<ChannelData> FilterChannelData { get; }

            public List<ConfigData> FilterConfigData { get; }

            /// <summary>
            /// A public field rather than a get-only property. The constructor sets it to match the
            /// shape it filled.
            /// </summary>
            public bool isFilter;

            public LiveData(ChannelData channelData, ConfigData config, long start)
            {
              this.NewChannelData = channelData;
              this.NewConfigData = config;
              this.isFilter = false;
              this.Start = start;
            }

            public LiveData(List<ChannelData> filterChannel, List<ConfigData> filterConfig, long start)
            {
              this.FilterChannelData = filterChannel;
              this.FilterConfigData = filterConfig;
              this.isFilter = true;
              this.Start = start;
            }
        }

        /// <summary>
        /// Archive payload: the data lists together with the requested time range, with start and
        /// end kept as DateTime values.
        /// </summary>
        public class ArchiveData
        {
            public List<ChannelData> ChannelData { get; }

            public List<ConfigData> ConfigData { get; }

            public DateTime Start { get; }

            public DateTime End { get; }

            public ArchiveData(
              List<ChannelData> channelData,
              List<ConfigData> configData,
              DateTime start,
              DateTime end)
            {
              this.ChannelData = channelData;
              this.ConfigData = configData;
              this.Start = start;
              this.End = end;
            }
        }

        /// <summary>
        /// Payload for both the Actual and Filter states. It carries the lists only, with no time
        /// range.
        /// </summary>
        public class ActualData
        {
            public List<ChannelData> ChannelData { get; }

            public List<ConfigData> ConfigData { get; }

            public ActualData(
              List<ChannelData> channelData,
              List<ConfigData> configData)
            {
              this.ChannelData = channelData;
              this.ConfigData = configData;
            }
        }
    }
}
