/*
 * Exposes the journal to callers. Live entries from EventLogger are re-raised through this class's
 * OnNewEvent with the original sender, and history queries go straight to IStoreEventLog. Only the
 * single-entry OnNewEvent is relayed; batches raised through EventLogger.OnNewEvents do not reach
 * this event.
 */
using Registrator.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Registrator.Core.EventLog
{
    public class EventLogFacade : IEventLogFacade
    {
        public event EventHandler<EventModel> OnNewEvent;

        private IStoreEventLog _storeEventLog;
        private EventLogger _eventLogger;

        public EventLogFacade(IStoreEventLog storeEventLog, EventLogger eventLogger)
        {
            _storeEventLog = storeEventLog;
            _eventLogger = eventLogger;
            _eventLogger.OnNewEvent += _eventLogger_OnNewEvent;
        }

        private void _eventLogger_OnNewEvent(object sender, EventModel e)
        {
            OnNewEvent?.Invoke(sender, e);
        }

        public Task<ArchiveDataResult<IReadOnlyList<EventModel>>> GetLog(IProgress<int> progress, DateTime start, DateTime end, CancellationToken token)
        {
            return _storeEventLog.GetLog(progress, start, end, token);
        }
    }
}
