/*
 * Checks that the container database can be reached, as an operation whose only work is asking the
 * database facade to throw when the database is not available.
 */
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Database;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Storage;

namespace Ellavan.Common.Sit.Manager.OperationService.Container
{
    class CheckDatabaseAvailabilityService : OperationServiceCore
    {
        readonly IContainerDatabaseFacade _containerDatabaseFacade;

        public CheckDatabaseAvailabilityService(
            IContainerDatabaseFacade containerDatabaseFacade,
            ILog log,
            OperationKey key,
            IStorage<Attempt> currentAttemptStorage) : base(log, key, currentAttemptStorage)
        {
            // Validation here uses Throw.IfNull with nameof rather than the inline ?? throw used
            // by the other services.
            Throw.IfNull(containerDatabaseFacade, nameof(containerDatabaseFacade));
            _containerDatabaseFacade = containerDatabaseFacade;
        }

        protected override void OperationCore(ICancellationToken cancellationToken)
        {
            // There is no return value: unavailability shows up only as an exception leaving
            // OperationCore.
            _containerDatabaseFacade.ThrowIfDatabaseIsNotAvailable(cancellationToken);
        }
    }
}
