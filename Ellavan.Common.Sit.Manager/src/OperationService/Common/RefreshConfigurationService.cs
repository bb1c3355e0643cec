/*
 * Wraps a configuration-provider refresh as an operation: the constructor takes the provider and
 * passes the log, operation key and attempt storage to OperationServiceCore, and the OperationCore
 * override forwards its cancellation token to Refresh.
 */
using System;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Configuration;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Storage;

namespace Ellavan.Common.Sit.Manager.OperationService.Common
{
    public class RefreshConfigurationService : OperationServiceCore
    {
        readonly IConfigurationProvider _configurationProvider;

        public RefreshConfigurationService(
            IConfigurationProvider configurationProvider,
            ILog log,
            OperationKey key,
            IStorage<Attempt> currentAttemptStorage)
            : base(log, key, currentAttemptStorage)
        {
            // A null provider makes construction fail here, rather than when the operation first
            // runs.
            _configurationProvider = configurationProvider ?? throw new ArgumentNullException("configurationProvider");
        }

        protected override void OperationCore(ICancellationToken cancellationToken)
        {
            _configurationProvider.Refresh(cancellationToken);
        }
    }
}
