/*
 * Holds the registrator info together with channel readings, configuration and optional relay data
 * as read-only properties. Clone and CopyWithReplace build new wrappers around the same sequence
 * references rather than copying their elements.
 */
using System.Collections.Generic;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Importer
{
    class ImportData : IImportData
    {
        public IRegistratorInfo RegistratorInfo { get; }

        /// <summary>
        /// A null argument keeps the current registrator info, so only a non-null value replaces
        /// it.
        /// </summary>
        public IBaseImportData CopyWithReplace(IRegistratorInfo registratorInfo)
            => new ImportData(registratorInfo ?? RegistratorInfo, Data, DataConf, RelayData);

        public IEnumerable<IChannelData> Data { get; }
        public IEnumerable<IChannelDataConfData> DataConf { get; }
        public IEnumerable<IRelayData> RelayData { get; }

        public object Clone() => new ImportData(RegistratorInfo, Data, DataConf, RelayData);

        /// <summary>
        /// relayData defaults to null, which is what the Excel importer leaves it as.
        /// </summary>
        public ImportData(IRegistratorInfo registratorInfo, IEnumerable<IChannelData> data, IEnumerable<IChannelDataConfData> dataConf, IEnumerable<IRelayData> relayData = null)
        {
            RegistratorInfo = registratorInfo;
            Data = data;
            DataConf = dataConf;
            RelayData = relayData;
        }
    }
}
