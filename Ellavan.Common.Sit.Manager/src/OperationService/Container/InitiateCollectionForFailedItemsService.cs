/*
 * Requests a fresh collection for whatever failed in the last collection of one container, based
 * on the status levels currently held in storage. OperationCore reads the stored state once and
 * keeps only the entries marked Failed. If this container's own container-collect operation is
 * among them, it raises one container start-collection message and stops. Otherwise it raises one
 * item start-collection message for each failed item-collect operation whose item belongs to this
 * container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Manager.Messaging;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.OperationService.Messaging;
using Ellavan.Common.Sit.Storage;

namespace Ellavan.Common.Sit.Manager.OperationService.Container
{
    /// <summary>
    /// Initiate collection service for process items that failed at last collection.
    /// </summary>
    public class InitiateCollectionForFailedItemsService : OperationServiceCore
    {
        private readonly ILog _logger;
        /// <summary>
        /// Used by both predicates to ignore statuses that belong to other containers.
        /// </summary>
        private readonly ContainerKey _containerKey;
        private readonly IStorage<OperationKey, StatusLevel> _statusLevelStorage;

        public InitiateCollectionForFailedItemsService(
            ContainerKey containerKey,
            IStorage<OperationKey, StatusLevel> operationsStatusLevelStorage,
            ILog log,
            OperationKey key,
            IStorage<Attempt> currentAttemptStorage)
            : base(log, key, currentAttemptStorage)
        {
            _containerKey = containerKey ?? throw new ArgumentNullException(nameof(containerKey));
            _statusLevelStorage = operationsStatusLevelStorage ?? throw new ArgumentNullException(nameof(operationsStatusLevelStorage));
            _logger = log ?? throw new ArgumentNullException(nameof(log));
        }

        protected override void OperationCore(ICancellationToken cancellationToken)
        {
            var operationStatuses = _statusLevelStorage.GetCurrentState();
            // The query is lazy, so it runs once for the Any check and again in the foreach below,
            // both times over the same state snapshot.
            var failedOperationStatuses = operationStatuses.Where(opStatus => opStatus.Value == StatusLevel.Failed);

            // A failed container-level collect takes precedence: in that case no item messages are
            // raised in this run.
            if (failedOperationStatuses.Any(IsContainerCollectorOperationStatus))
            {
                RaiseOnMessageAvailableEvent(new ContainerStartCollectionMessage(_containerKey));
                return;
            }

            // The cast cannot fail because IsItemCollectorOperationStatus has already matched the
            // key as an ItemOperationKey. For example, if item A's collect is Failed and item B's
            // is in another status, only A gets a message.
            foreach (var itemKey in failedOperationStatuses
                .Where(IsItemCollectorOperationStatus)
                .Select(opStatus => ((ItemOperationKey)opStatus.Key).ItemKey))
            {
                RaiseOnMessageAvailableEvent(new ItemStartCollectionMessage(itemKey));
            }
        }

        /// <summary>
        /// Matches only a container key equal to this container with the ContainerCollect name; any
        /// other key type or operation name yields false.
        /// </summary>
        private bool IsContainerCollectorOperationStatus(KeyValuePair<OperationKey, StatusLevel> opStatus)
        {
            return opStatus.Key is ContainerOperationKey containerOperationKey
                   && containerOperationKey.ContainerKey.Equals(_containerKey)
                   && containerOperationKey.OperationName.Equals(OperationNames.ContainerCollect);
        }

        /// <summary>
        /// The container is taken from the item key itself, so failed item collects from other
        /// containers are skipped.
        /// </summary>
        private bool IsItemCollectorOperationStatus(KeyValuePair<OperationKey, StatusLevel> opStatus)
        {
            return opStatus.Key is ItemOperationKey itemOperationKey
                   && itemOperationKey.ItemKey.Container.Equals(_containerKey)
                   && itemOperationKey.OperationName.Equals(OperationNames.ItemCollect);
        }
    }
}
