/*
 * Acts as a watchdog signal. Each alive call reports the data collection as in progress at the
 * current time through the injected status writer, and it writes a trace line only once in every
 * fifteen calls.
 */
using System.Collections.Generic;
using Ellavan.AuditCoreHelpers.DataCollectionStatus;
using Ellavan.Common.Services.Threading;
using System.Diagnostics;

namespace Ellavan.AuditCoreHelpers
{
    public class AuditCoreDataCollectionStatusSignal : IWatchdogSignal
    {
        private readonly ISubsystemCollectionStatusWriter _statusManager;
        private long _infoCounter;

        #region Constructors

        public AuditCoreDataCollectionStatusSignal(ISubsystemCollectionStatusWriter statusManager)
        {
            _statusManager = statusManager;
        }

        #endregion Constructors

        public void SignalAlive()
        {
            _infoCounter++;
            // The counter is incremented before this check, so the trace fires on calls 15, 30, 45
            // and so on, never on the first call.
            if (_infoCounter % 15 == 0)
            {
                Trace.TraceInformation("Stay alive signal");
            }

            _statusManager.SetStateOfCurrentTime(
                ManagedObjectsDataCollectionState.RunInProgress,
                string.Empty,
                new Dictionary<System.Guid, DataCollectionResult>());
        }
    }
}
