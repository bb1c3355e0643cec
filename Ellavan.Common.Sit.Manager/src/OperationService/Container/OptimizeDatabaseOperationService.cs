/*
 * Runs database optimization for a container as an operation. Each run fetches the database facade
 * from the provider and calls OptimizeDatabase with the run's cancellation token. Exceptions from
 * either call are not caught here.
 */
using System;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Database;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Storage;

namespace Ellavan.Common.Sit.Manager.OperationService.Container
{
    /// <summary>
    /// Optimize database.
    /// </summary>
    public class OptimizeDatabaseOperationService : OperationServiceCore
    {
        /// <summary>
        /// The facade comes from the provider on each run and is not held between runs.
        /// </summary>
        private readonly IProvider<IContainerDatabaseFacade> _containerDatabaseFacadeProvider;

        public OptimizeDatabaseOperationService(IProvider<IContainerDatabaseFacade> containerDatabaseFacadeProvider, ILog log, OperationKey key, IStorage<Attempt> currentAttemptStorage)
            : base(log, key, currentAttemptStorage)
        {
            _containerDatabaseFacadeProvider = containerDatabaseFacadeProvider ?? throw new ArgumentNullException(nameof(containerDatabaseFacadeProvider));
        }

        protected override void OperationCore(ICancellationToken cancellationToken)
        {
            // The token is passed through, so cancellation during optimization depends on how the
            // facade handles it.
            _containerDatabaseFacadeProvider.Get().OptimizeDatabase(cancellationToken);
        }
    }
}
