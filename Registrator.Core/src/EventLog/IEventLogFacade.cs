/*
 * Gives callers the event log: subscribers are notified of new EventModel entries, and GetLog
 * loads stored events between two times asynchronously with progress and cancellation.
 */
using Registrator.Core.Communication;
using Registrator.Core.Models;
using Registrator.Core.Users;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace Registrator.Core.EventLog {
    public interface IEventLogFacade {
        event EventHandler<EventModel> OnNewEvent;
        Task<ArchiveDataResult<IReadOnlyList<EventModel>>> GetLog(IProgress<int> progress, DateTime start, DateTime end, CancellationToken token);
    }
}
