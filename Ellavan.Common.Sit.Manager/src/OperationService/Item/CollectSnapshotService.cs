/*
 * Runs snapshot collection for an item. On each run it fetches the collect configuration and
 * records the expected start of the last attempt through a consumer. It then calls the collector,
 * passing an adapter that forwards the collector's errors and warnings to this service's log. A
 * failure to record the start time is logged and does not stop collection. Exceptions from the
 * configuration provider or from Collect are not caught here and leave OperationCore.
 */
using System;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Collect;
using Ellavan.Common.Sit.Consumer;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Storage;
using Ellavan.Common.Sit.Time;

namespace Ellavan.Common.Sit.Manager.OperationService.Item
{
    public class CollectSnapshotService : Ellavan.Common.Sit.OperationService.OperationServiceCore
    {
        public interface ILog : OperationServiceCore.ILog
        {
            void SetLastCollectionStartedDateTimeFailed(Exception ex);

            void CollectErrorHasOccured(string error);

            void CollectWarningHasOccured(string warning);
        }

        private readonly ILog log;
        private readonly IDateTime dateTime;
        private readonly IItemSnapshotCollector itemSnapshotCollector;
        /// <summary>
        /// Receives the ExpectedStart of the last attempt before each collection.
        /// </summary>
        private readonly IConsumer<DateTime> lastCollectionStartedDateTime;
        private readonly IProvider<object> collectConfigurationProvider;

        public CollectSnapshotService(
            IItemSnapshotCollector itemSnapshotCollector,
            IConsumer<DateTime> lastCollectionStartedDateTime,
            IProvider<object> collectConfigurationProvider,
            ILog log,
            OperationKey key,
            IStorage<Attempt> currentAttemptStorage,
            IDateTime dateTime = null)
            : base(log, key, currentAttemptStorage)
        {
            if (itemSnapshotCollector == null)
            {
                throw new ArgumentNullException("itemSnapshotCollector");
            }

            if (lastCollectionStartedDateTime == null)
            {
                throw new ArgumentNullException("itemInitialLastCollectionStartedDateTime");
            }

            if (collectConfigurationProvider == null)
            {
                throw new ArgumentNullException("collectConfigurationProvider");
            }

            this.log = log ?? throw new ArgumentNullException("log");
            this.dateTime = dateTime ?? SystemDateTime.Instance;
            this.itemSnapshotCollector = itemSnapshotCollector;
            this.lastCollectionStartedDateTime = lastCollectionStartedDateTime;
            this.collectConfigurationProvider = collectConfigurationProvider;
        }

        protected override void OperationCore(ICancellationToken cancellationToken)
        {
            var configuration = this.collectConfigurationProvider.Get();

            // This runs after the configuration is fetched, so a provider failure skips both the
            // timestamp and the collection. It runs before Collect, so the timestamp is written
            // even if collection later fails.
            this.SaveLastAttemptExpectedStart();

            this.itemSnapshotCollector.Collect(
                configuration,
                new CollectLog(this.log),
                cancellationToken);
        }

        private void SaveLastAttemptExpectedStart()
        {
            try
            {
                // A null last attempt leaves the consumer untouched. Any exception from reading
                // the attempt or from Put is logged and swallowed so that collection still
                // proceeds.
                var lastAttempt = this.GetLastAttemptCore();

                if (lastAttempt != null)
                {
                    this.lastCollectionStartedDateTime.Put(lastAttempt.ExpectedStart);
                }
            }
            catch (Exception ex)
            {
                this.log.SetLastCollectionStartedDateTimeFailed(ex);
            }
        }

        /// <summary>
        /// Adapter that exposes only the ICollectLog methods of the service log to the collector,
        /// forwarding each message unchanged.
        /// </summary>
        private sealed class CollectLog : ICollectLog
        {
            private readonly ILog log;

            public CollectLog(ILog log)
            {
                this.log = log;
            }

            public void CollectErrorHasOccured(string error)
            {
                this.log.CollectErrorHasOccured(error);
            }

            public void CollectWarningHasOccured(string warning)
            {
                this.log.CollectWarningHasOccured(warning);
            }
        }
    }
}
