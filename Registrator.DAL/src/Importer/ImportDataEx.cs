/*
 * Extends the channel import result with event records, built either from raw sequences or by
 * merging an IImportData with an IImportEvent.
 */
using System.Collections.Generic;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Importer
{
    class ImportDataEx : ImportData, IImportDataEx
    {
        public IEnumerable<IEventData> Events { get; }

        public ImportDataEx(IRegistratorInfo registratorInfo, IEnumerable<IChannelData> data, IEnumerable<IChannelDataConfData> dataConf, IEnumerable<IEventData> events) : base(registratorInfo, data, dataConf)
        {
            Events = events;
        }
        public ImportDataEx(IRegistratorInfo registratorInfo, IEnumerable<IChannelData> data, IEnumerable<IChannelDataConfData> dataConf, IEnumerable<IRelayData> relayData, IEnumerable<IEventData> events) : base(registratorInfo, data, dataConf, relayData)
        {
            Events = events;
        }

        /// <summary>
        /// Takes the registrator info from data and ignores the one in events. Neither argument is
        /// null-checked here.
        /// </summary>
        public ImportDataEx(IImportData data, IImportEvent events) : base(data.RegistratorInfo, data.Data, data.DataConf, data.RelayData)
        {
            Events = events.Data;
        }

        /// <summary>
        /// Lets the registrator info be supplied separately. A null data or events argument yields
        /// null sequences instead of throwing.
        /// </summary>
        public ImportDataEx(IRegistratorInfo registratorInfo, IImportData data, IImportEvent events) : base(registratorInfo, data?.Data, data?.DataConf, data?.RelayData)
        {
            Events = events?.Data;
        }
    }
}
