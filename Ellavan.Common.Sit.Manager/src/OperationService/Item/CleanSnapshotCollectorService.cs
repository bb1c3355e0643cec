/*
 * Runs a cleanup operation that, on each run, reads a CleanSnapshotCollectorConfiguration from its
 * provider and hands it to the item snapshot collector's Clean method.
 */
using System;
using Ellavan.Common.Sit.Collect;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Storage;

namespace Ellavan.Common.Sit.Manager.OperationService.Item
{
    public class CleanSnapshotCollectorService : OperationServiceCore
    {
        private readonly IItemSnapshotCollector itemSnapshotCollector;
        private readonly IProvider<CleanSnapshotCollectorConfiguration> configurationProvider;

        /// <summary>
        /// Both the collector and the configuration provider are required; the log, key and attempt
        /// storage go to OperationServiceCore.
        /// </summary>
        public CleanSnapshotCollectorService(IItemSnapshotCollector itemSnapshotCollector, IProvider<CleanSnapshotCollectorConfiguration> configurationProvider, ILog log,
            OperationKey key,
            IStorage<Attempt> currentAttemptStorage)
            : base(log, key, currentAttemptStorage)
        {
            if (itemSnapshotCollector == null)
            {
                throw new ArgumentNullException("itemSnapshotCollector");
            }

            if (configurationProvider == null)
            {
                throw new ArgumentNullException("configurationProvider");
            }

            this.itemSnapshotCollector = itemSnapshotCollector;
            this.configurationProvider = configurationProvider;
        }

        protected override void OperationCore(Cancellation.ICancellationToken cancellationToken)
        {
            // The configuration is fetched on each run rather than cached, so provider changes
            // apply on the next run; exceptions from Get or Clean are not caught here.
            CleanSnapshotCollectorConfiguration configuration = this.configurationProvider.Get();
            this.itemSnapshotCollector.Clean(configuration);
        }
    }
}
