/*
 * Pairs registrator info with a sequence of event records. Clone and CopyWithReplace reuse the
 * same sequence reference.
 */
using System.Collections.Generic;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Importer
{
    class ImportEvent : IImportEvent
    {
        public IRegistratorInfo RegistratorInfo { get; }

        /// <summary>
        /// A null argument keeps the current registrator info.
        /// </summary>
        public IBaseImportData CopyWithReplace(IRegistratorInfo registratorInfo)
            => new ImportEvent(registratorInfo ?? RegistratorInfo, Data);

        public IEnumerable<IEventData> Data { get; }

        public object Clone() => new ImportEvent(RegistratorInfo, Data);

        public ImportEvent(IRegistratorInfo registratorInfo, IEnumerable<IEventData> data)
        {
            RegistratorInfo = registratorInfo;
            Data = data;
        }
    }
}
