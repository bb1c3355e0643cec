/*
 * Refreshes the locally stored collector sessions as an operation. The constructor null-checks a
 * refresh provider of extended collector sessions, and the OperationCore override calls its
 * Refresh with the operation's cancellation token. The log, key and current-attempt storage pass
 * unchanged to OperationServiceCore.
 */
using System;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.RefreshableProvider;
using Ellavan.Common.Sit.Sessions.CollectorSessions.Extended;
using Ellavan.Common.Sit.Storage;

namespace Ellavan.Common.Sit.Manager.OperationService.Common
{
    public class RefreshLocalSessionsProviderService : OperationServiceCore
    {
        readonly IRefreshProvider<ICollectorSessionsExtended> _localStorageCollectorSessionsProvider;

        public RefreshLocalSessionsProviderService(
            IRefreshProvider<ICollectorSessionsExtended> localStorageCollectorSessionsProvider,
            ILog log, 
            OperationKey key, 
            IStorage<Attempt> currentAttemptStorage)
            : base(log, key, currentAttemptStorage)
        {
            // Null is rejected with the parameter name, so a missing provider surfaces when the
            // service is built rather than when it runs.
            _localStorageCollectorSessionsProvider = localStorageCollectorSessionsProvider ??
                                                     throw new ArgumentNullException("localStorageCollectorSessionsProvider");
        }

        protected override void OperationCore(ICancellationToken cancellationToken)
        {
            _localStorageCollectorSessionsProvider.Refresh(cancellationToken);
        }
    }
}
