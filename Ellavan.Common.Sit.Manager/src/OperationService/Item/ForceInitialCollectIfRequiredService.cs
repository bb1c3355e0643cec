/*
 * Checks whether a collection start time has ever been recorded for one item and, if none has,
 * raises a message asking for that item's collect snapshot operation to be forced. A provider
 * value equal to default(DateTime) is the only case that raises the message; any other value makes
 * the run a no-op.
 */
using System;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.OperationService.Messaging;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Storage;

namespace Ellavan.Common.Sit.Manager.OperationService.Item
{
    public class ForceInitialCollectIfRequiredService :
        Ellavan.Common.Sit.OperationService.OperationServiceCore
    {
        private readonly ItemKey itemKey;
        private readonly IProvider<DateTime> lastStartCollectionDateTimeProvider;

        public ForceInitialCollectIfRequiredService(
            ItemKey itemKey,
            IProvider<DateTime> lastStartCollectionDateTimeProvider,
            ILog log,
            OperationKey key,
            IStorage<Attempt> currentAttemptStorage)
            : base(log, key, currentAttemptStorage)
        {
            if (itemKey == null)
            {
                throw new ArgumentNullException("itemKey");
            }

            if (lastStartCollectionDateTimeProvider == null)
            {
                throw new ArgumentNullException("lastStartCollectionDateTimeProvider");
            }

            this.itemKey = itemKey;
            this.lastStartCollectionDateTimeProvider = lastStartCollectionDateTimeProvider;
        }

        protected override void OperationCore(ICancellationToken cancellationToken)
        {
            var lastStartCollectionDateTime = this.lastStartCollectionDateTimeProvider.Get();

            // default(DateTime) is DateTime.MinValue; any other value, however old, means no
            // message is raised.
            if (lastStartCollectionDateTime == default(DateTime))
            {
                // The message names the operation by ManagerConst.CollectSnapshotOperationName and
                // this service's item key and is sent through the base class event; this operation
                // does no collecting itself.
                this.RaiseOnMessageAvailableEvent(
                    new ForceOperationMessage(new ItemOperationKey(ManagerConst.CollectSnapshotOperationName, this.itemKey)));
            }
        }
    }
}
