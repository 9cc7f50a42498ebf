using System.Collections.Generic;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Models;

namespace Registrator.DAL.Exporter
{
    /// <summary>
    /// Данные для экспорта
    /// </summary>
    public class ExportData : IExportData
    {
        #region Свойства

        /// <summary>
        /// Проверка данных
        /// </summary>
        public bool IsValid => ChannelConf != null && Data != null;

        /// <summary>
        /// Параметры канала
        /// </summary>
        public IEnumerable<IChannelConfData> ChannelConf { get; }

        /// <summary>
        /// Данные измерений
        /// </summary>
        public IEnumerable<IChannelData> Data { get; }

        /// <summary>
        /// Данные из таблицы с параметрами сигнала
        /// </summary>
        public IEnumerable<IChannelDataConfData> DataConf { get; }

        /// <summary>
        /// Параметры реле
        /// </summary>
        public IEnumerable<IRelayConfData> RelayConf { get; }

        /// <summary>
        /// Данные реле
        /// </summary>
        public IEnumerable<IRelayData> RelayData { get; }

        /// <summary>
        /// Группы каналов
        /// </summary>
        public IChannelGroups ChannelGroups { get; }

        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="channelConf">Параметры канала</param>
        /// <param name="data">Данные измерений</param>
        /// <param name="dataConf">Данные из таблицы с параметрами сигнала</param>
        /// <param name="relayConf">Параметры реле</param>
        /// <param name="relayData">Данные реле</param>
        /// <param name="channelGroups">Группы каналов</param>
        public ExportData(IEnumerable<IChannelConfData> channelConf, IEnumerable<IChannelData> data, IEnumerable<IChannelDataConfData> dataConf, 
                          IEnumerable<IRelayConfData> relayConf = null, IEnumerable<IRelayData> relayData = null, IChannelGroups channelGroups = null)
        {
            // References are stored without copying, so lazily evaluated sequences are enumerated
            // only when the exporter reads them.
            ChannelConf = channelConf;
            Data = data;
            DataConf = dataConf;
            RelayConf = relayConf;
            RelayData = relayData;
            ChannelGroups = channelGroups;
        }

        #endregion
    }

    /// <summary>
    /// Данные для экспорта регистратора
    /// </summary>
    public class ExportDataEx : ExportData, IExportDataEx
    {
        #region Свойства

        /// <summary>
        /// Данные
        /// </summary>
        public IEnumerable<IEventData> EventData { get; }

        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="channelConf">Параметры канала</param>
        /// <param name="data">Данные измерений</param>
        /// <param name="dataConf">Данные из таблицы с параметрами сигнала</param>
        /// <param name="eventData">Данные</param>
        /// <param name="channelGroups">Группы каналов</param>
        public ExportDataEx(IEnumerable<IChannelConfData> channelConf, IEnumerable<IChannelData> data, IEnumerable<IChannelDataConfData> dataConf, IEnumerable<IEventData> eventData, IChannelGroups channelGroups = null) : 
            base(channelConf, data, dataConf, null, null, channelGroups)
        {
            // Relay settings and relay data are passed to the base as null in this overload.
            EventData = eventData;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="channelConf">Параметры канала</param>
        /// <param name="data">Данные измерений</param>
        /// <param name="dataConf">Данные из таблицы с параметрами сигнала</param>
        /// <param name="relayConf">Параметры реле</param>
        /// <param name="relayData">Данные реле</param>
        /// <param name="eventData">Данные</param>
        /// <param name="channelGroups">Группы каналов</param>
        public ExportDataEx(IEnumerable<IChannelConfData> channelConf, IEnumerable<IChannelData> data, IEnumerable<IChannelDataConfData> dataConf, IEnumerable<IRelayConfData> relayConf, IEnumerable<IRelayData> relayData, IEnumerable<IEventData> eventData, IChannelGroups channelGroups = null) :
            base(channelConf, data, dataConf, relayConf, relayData, channelGroups)
        {
            EventData = eventData;
        }

        /// <summary>
        /// Either argument may be null; missing parts become null properties, so IsValid then
        /// reports false instead of this constructor throwing. Relay data and channel groups are
        /// not carried over from data.
        /// </summary>
        public ExportDataEx(IExportData data, IExportEvent eventData) :
            base(data?.ChannelConf, data?.Data, data?.DataConf)
        {
            // A null eventData gives null EventData, and the Excel exporter then writes only the
            // headers on the event sheet.
            EventData = eventData?.EventData;
        }

        #endregion
    }
}
