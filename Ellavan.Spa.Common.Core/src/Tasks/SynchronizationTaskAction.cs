/*
 * Delegate for one synchronization run, taking a health provider proxy, force and summary flags, a
 * Reference<bool> for exception handling, and a cancellation token.
 */
using System.Threading;

namespace Ellavan.Spa.Common.Core.Tasks
{
    public delegate void SynchronizationTaskAction(HealthProviderProxy healthProvider, 
        bool isForced, bool isSummaryReport, Reference<bool> handleException, CancellationToken cancellationToken);
}
