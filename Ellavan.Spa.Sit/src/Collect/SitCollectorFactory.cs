/*
 * Builds a SitCollector together with the snapshot consumer and principal processor it depends on.
 * One consumer is created first and shared. The collector receives it directly, and the principal
 * processor receives its principal and membership consumers, so both sides feed the same consumer.
 * The same collect status object and cancellation token go to both the collector and the
 * processor, so progress and cancellation are shared between them.
 */
namespace Ellavan.Spa.Sit.Collect
{
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Sit.StatusStorage;
    using Ellavan.Spa.Core.Configurations;
    using Ellavan.Spa.Services.Interfaces.StateInTime;
    using Ellavan.Spa.Sit.Collect.Consumer;
    using Ellavan.Spa.Sit.GroupMembers;
    using Ellavan.Spa.Sit.Snapshot;
    using Ellavan.Spa.Sit.Snapshot.Adapter;
    using Ellavan.Spa.Sit.Collect.PrincipalProcessor;
    using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime;

    using global::Common.Logging;

    public static class SitCollectorFactory
    {
        public static ISitCollector GetSitCollector(string snapshotFolder, string snapshotArchivePath, CustomResourceWrapper<IStateInTimeService> stateInTimeService, IGroupMembersPagedAsyncLookup lookup, SitConfiguration sitConfiguration, IManagedObjectConfiguration managedObjectConfiguration, ICollectStatus collectStatus, CancellationToken cancellationToken, ILog logger)
        {
            // Created once, before either user, so that the collector and the principal processor
            // hold the same consumer instance rather than two separate ones.
            ICollectConsumer collectConsumer = CreateCollectConsumer(snapshotFolder, snapshotArchivePath);

            return
                new SitCollector(
                    stateInTimeService,
                    collectConsumer,
                    CreatePrincipalProcessor(sitConfiguration, lookup, collectConsumer, collectStatus, cancellationToken),
                    collectStatus,
                    sitConfiguration,
                    managedObjectConfiguration,
                    cancellationToken,
                    logger);
        }

        /// <summary>
        /// Wraps the compressed snapshot writer for the given folder and archive path in an adapter
        /// that exposes it as a collect consumer.
        /// </summary>
        private static ICollectConsumer CreateCollectConsumer(string snapshotFolder, string snapshotArchivePath)
        {
            return
                new CollectConsumerAdapter(
                    Factory.GetCompressedSnapshotWriter(snapshotFolder, snapshotArchivePath));
        }

        /// <summary>
        /// The processor gets no consumer of its own. It takes the principal and membership
        /// consumers from the consumer passed in, so its output reaches the same consumer the
        /// collector writes to.
        /// </summary>
        private static IPrincipalProcessor CreatePrincipalProcessor(
            SitConfiguration sitConfiguration, 
            IGroupMembersPagedAsyncLookup lookup, 
            ICollectConsumer consumer, 
            ICollectStatus collectStatus, 
            CancellationToken cancellationToken)
        {
            // Directory lookups are paged and threaded per the configuration.
            var config = new MConfig
            {
                PageSize = sitConfiguration.ResolveAdRowLimit, 
                MaxThreads = sitConfiguration.ResolveAdThreadCount,
                RetryTimeout = sitConfiguration.ResolveAdRetryTimeout
            };

            var processor =
                new PrincipalProcessor.PrincipalProcessor(
                    lookup, 
                    config,
                    consumer.GetPrincipalConsumer(),
                    consumer.GetMembershipConsumer(),
                    collectStatus,
                    cancellationToken);
            return processor;
        }
    }
}
