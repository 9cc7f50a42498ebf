/*
 * Loads stored events between a start and end time asynchronously, with progress reporting and a
 * cancellation token.
 */
using Registrator.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace Registrator.Core.EventLog {
    public interface IStoreEventLog {
        Task<ArchiveDataResult<IReadOnlyList<EventModel>>> GetLog(IProgress<int> progress, DateTime start, DateTime end, CancellationToken token);
    }
}
