/*
 * Refreshes the remotely stored collector sessions as an operation. It has the same shape as the
 * local-sessions service but works over plain ICollectorSessions instead of the extended
 * interface. OperationCore only forwards the cancellation token to the refresh provider.
 */
using System;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.RefreshableProvider;
using Ellavan.Common.Sit.Sessions.CollectorSessions;
using Ellavan.Common.Sit.Storage;

namespace Ellavan.Common.Sit.Manager.OperationService.Common
{
    public class RefreshRemoteSessionsProviderService : OperationServiceCore
    {
        readonly IRefreshProvider<ICollectorSessions> _remoteStorageCollectorSessionsProvider;

        public RefreshRemoteSessionsProviderService(
            IRefreshProvider<ICollectorSessions> remoteStorageCollectorSessionsProvider,
            ILog log,
            OperationKey key,
            IStorage<Attempt> currentAttemptStorage)
            : base(log, key, currentAttemptStorage)
        {
            // The base constructor runs before this check, so the log, key and attempt storage are
            // handed to OperationServiceCore before a null provider throws ArgumentNullException.
            _remoteStorageCollectorSessionsProvider = remoteStorageCollectorSessionsProvider ??
                                                      throw new ArgumentNullException("remoteStorageCollectorSessionsProvider");
        }

        protected override void OperationCore(ICancellationToken cancellationToken)
        {
            _remoteStorageCollectorSessionsProvider.Refresh(cancellationToken);
        }
    }
}
