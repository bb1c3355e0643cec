namespace Ellavan.Common.Sit.Manager.OperationService.Common
{
    using Ellavan.Common.Sit.Cancellation;
    using Ellavan.Common.Sit.Impersonation;
    using Ellavan.Common.Sit.OperationService;
    using Ellavan.Common.Sit.OperationService.Attempts;
    using Ellavan.Common.Sit.OperationService.Keys;
    using Ellavan.Common.Sit.Storage;

    /// <summary>
    /// Represents a service that is called periodically to clean up impersonation cache.
    /// </summary>
    public class CleanImpersonationCacheService : OperationServiceCore
    {
        /// <summary>
        /// The cache is supplied from outside and shared, so refreshing it here affects every other
        /// user of the same instance.
        /// </summary>
        private readonly ImpersonationCache impersonationCache;

        /// <summary>
        /// Initializes a new instance of the <see cref="CleanImpersonationCacheService"/> class.
        /// </summary>
        /// <param name="impersonationCache">The impersonation cache to operate on.</param>
        /// <param name="log"><inheritdoc cref="OperationServiceCore.OperationServiceCore(ILog, OperationKey, IStorage{Attempt})"/></param>
        /// <param name="key"><inheritdoc cref="OperationServiceCore.OperationServiceCore(ILog, OperationKey, IStorage{Attempt})"/></param>
        /// <param name="currentAttemptStorage"><inheritdoc cref="OperationServiceCore.OperationServiceCore(ILog, OperationKey, IStorage{Attempt})"/></param>
        public CleanImpersonationCacheService(ImpersonationCache impersonationCache, ILog log, OperationKey key, IStorage<Attempt> currentAttemptStorage)
            : base(log, key, currentAttemptStorage)
        {
            // A null cache is refused up front, since OperationCore would otherwise fail on every
            // scheduled run instead of once here.
            this.impersonationCache = impersonationCache ?? throw new System.ArgumentNullException(nameof(impersonationCache));
        }

        /// <inheritdoc/>
        protected override void OperationCore(ICancellationToken cancellationToken)
        {
            // The cancellation token is not passed on, so a refresh in progress runs to completion
            // even if the operation is cancelled.
            this.impersonationCache.Refresh();
        }
    }
}
