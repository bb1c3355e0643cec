/*
 * Builds a status snapshot by reading container states, operation statuses and snapshot database
 * upload statuses once, then giving each container and each of its items a StatusLevel. Only
 * containers in the Valid state are graded from their operations; any other container, and every
 * item it holds, is reported as OK. All levels are folded with StatusLevel.Sum starting from OK,
 * and both maps are returned together in a StatusState.
 */
namespace Ellavan.Common.Sit.Status.Calculator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ellavan.Common.Sit;
    using Ellavan.Common.Sit.Keys;
    using Ellavan.Common.Sit.OperationService.Keys;
    using Ellavan.Common.Sit.Provider;

    /// <summary>
    /// Calculates status of SiT/STE instance.
    /// </summary>
    public class SitStatusCalculator : IStatusCalculator
    {
        private readonly IProvider<IReadOnlyDictionary<OperationKey, StatusLevel>> operationStatusProvider;

        private readonly IProvider<IReadOnlyDictionary<ItemKey, StatusLevel>> snapshotDatabaseUploadStatusProvider;

        private readonly IProvider<IReadOnlyDictionary<ContainerKey, ContainerState>> containerStateProvider;

        private readonly IProvider<ContainerKey, ICollection<ItemKey>> itemsProvider;

        public SitStatusCalculator(
            IProvider<IReadOnlyDictionary<OperationKey, StatusLevel>> operationStatusProvider,
            IProvider<IReadOnlyDictionary<ItemKey, StatusLevel>> snapshotDatabaseUploadStatusProvider,
            IProvider<IReadOnlyDictionary<ContainerKey, ContainerState>> containerStateProvider,
            IProvider<ContainerKey, ICollection<ItemKey>> itemsProvider)
        {
            // Each dependency is required; a null argument fails construction with
            // ArgumentNullException.
            this.operationStatusProvider = operationStatusProvider ?? throw new ArgumentNullException(nameof(operationStatusProvider));
            this.snapshotDatabaseUploadStatusProvider = snapshotDatabaseUploadStatusProvider ?? throw new ArgumentNullException(nameof(snapshotDatabaseUploadStatusProvider));
            this.containerStateProvider = containerStateProvider ?? throw new ArgumentNullException(nameof(containerStateProvider));
            this.itemsProvider = itemsProvider ?? throw new ArgumentNullException(nameof(itemsProvider));
        }

        /// <summary>
        /// Calculates the current status of all SiT/SiS instances.
        /// </summary>
        public StatusState CalculateCurrentStatus()
        {
            // Each provider is read once per call, so every container and item is graded against
            // the same set of states.
            var containerStates = this.containerStateProvider.Get();
            var operationsStates = this.operationStatusProvider.Get();
            var databaseUploadStates = this.snapshotDatabaseUploadStatusProvider.Get();

            // A container whose state is not Valid gets OK without its operations being examined.
            var containersStatusesLevels = containerStates.ToDictionary(
                x => x.Key,
                x => x.Value.Equals(ContainerState.Valid)
                    ? CalculateContainerStatusLevel(x.Key, operationsStates)
                    : StatusLevel.OK);

            // The items of each container are paired with their parent container's state, so an
            // item's grading follows its container. The items provider is called once per
            // container. ToDictionary throws ArgumentException if the same item key comes from two
            // containers.
            var itemsStatusesLevels =
                containerStates.SelectMany(y =>
                        this.itemsProvider
                            .Get(y.Key)
                            .Select(itemKey => new KeyValuePair<ItemKey, ContainerState>(itemKey, y.Value)))
                    .ToDictionary(
                        y => y.Key,
                        y => y.Value.Equals(ContainerState.Valid)
                                ? CalculateItemStatusLevel(y.Key, operationsStates, databaseUploadStates)
                                : StatusLevel.OK);

            return new StatusState(containersStatusesLevels, itemsStatusesLevels);
        }

        // Calculate container status level by running operations
        private static StatusLevel CalculateContainerStatusLevel(
            ContainerKey containerKey,
            IReadOnlyDictionary<OperationKey, StatusLevel> operationsStates)
        {
            // Passes the call straight through to the single-container calculation.
            return CalculateSingleContainerStatusLevel(containerKey, operationsStates);
        }

        // Calculate status level of single container
        private static StatusLevel CalculateSingleContainerStatusLevel(
            ContainerKey containerKey,
            IReadOnlyDictionary<OperationKey, StatusLevel> operationsStates)
        {
            // Common operations count toward every container; container operations count only
            // toward the container whose key they carry, and any other key type is ignored. With
            // no matching entries the fold returns OK.
            return operationsStates.Where(x =>
                    x.Key is CommonOperationKey || (x.Key as ContainerOperationKey)?.ContainerKey.Equals(containerKey) == true)
                .Aggregate(StatusLevel.OK, (sum, x) => sum.Sum(x.Value));
        }

        // Calculate item status level by running operations and uploading snapshots
        private static StatusLevel CalculateItemStatusLevel(
            ItemKey itemKey,
            IReadOnlyDictionary<OperationKey, StatusLevel> operationsStates,
            IReadOnlyDictionary<ItemKey, StatusLevel> databaseUploadStates)
        {
            // An item's level combines its own operation level with its database upload level.
            return
                CalculateSingleItemStatusLevel(itemKey, operationsStates)
                    .Sum(CalculateDatabaseUploadStatusLevel(itemKey, databaseUploadStates));
        }

        // Calculate status level of single item
        private static StatusLevel CalculateSingleItemStatusLevel(
            ItemKey itemKey,
            IReadOnlyDictionary<OperationKey, StatusLevel> operationsStates)
        {
            // Only item operations for this exact item count here; common and container operations
            // are not folded into item levels.
            return operationsStates.Where(x => (x.Key as ItemOperationKey)?.ItemKey.Equals(itemKey) == true)
                .Aggregate(StatusLevel.OK, (sum, x) => sum.Sum(x.Value));
        }

        // Calculate status level of how database hase been uploaded
        private static StatusLevel CalculateDatabaseUploadStatusLevel(
            ItemKey itemKey,
            IReadOnlyDictionary<ItemKey, StatusLevel> databaseUploadStates)
        {
            // An item with no upload entry contributes OK.
            return databaseUploadStates.Where(x => x.Key.Equals(itemKey))
                .Aggregate(StatusLevel.OK, (sum, x) => sum.Sum(x.Value));
        }
    }
}
