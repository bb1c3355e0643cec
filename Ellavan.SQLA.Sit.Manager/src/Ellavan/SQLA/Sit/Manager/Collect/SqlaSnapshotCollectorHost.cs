/*
 * Runs one snapshot collection for an item. The caller's object is checked to be a
 * CollectConfiguration, the SIT event writer proxy is refreshed, and a clone of the configuration
 * has its omit path and type lists replaced by the providers' current values. The clone is traced
 * for the item, then a SnapshotCollector runs synchronously and writes through a CollectConsumer
 * rooted at the temp directory. The caller's cancellation token is forwarded to a local source
 * whose token both consumer and collector share, so a cancel request reaches them together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Ellavan.Common.Sit;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Collect;
using Ellavan.Common.Sit.Collect.Collector;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Status.EventViewer.Proxy;
using Ellavan.Common.Sit.Tracer;
using Ellavan.SQLA.Sit.Collect;
using Ellavan.SQLA.Sit.Configuration;
using Ellavan.SQLA.Sit.Snapshot;
using CancellationTokenSource = Ellavan.Common.Sit.Cancellation.CancellationTokenSource;

namespace Ellavan.SQLA.Sit.Manager.Collect
{
    /// <summary>
    /// The four providers and the proxy are required, and each is read during every ExecuteCollect
    /// call rather than captured once.
    /// </summary>
    public class SqlaSnapshotCollectorHost : ICollector
    {
        readonly IProvider<ItemKey, ITracer> tracerProvider;
        readonly IProvider<IEnumerable<string>> omitPathsProvider;
        readonly IProvider<IEnumerable<string>> omitTypesProvider;
        readonly SitEventWriterRefreshableProxy sitEventWriterRefreshableProxy;

        public SqlaSnapshotCollectorHost(
            IProvider<ItemKey, ITracer> tracerProvider,
            IProvider<IEnumerable<string>> omitPathsProvider,
            IProvider<IEnumerable<string>> omitTypesProvider,
            SitEventWriterRefreshableProxy sitEventWriterRefreshableProxy)
        {
            this.tracerProvider = tracerProvider ?? throw new ArgumentNullException(nameof(tracerProvider));
            this.omitPathsProvider = omitPathsProvider ?? throw new ArgumentNullException(nameof(omitPathsProvider));
            this.omitTypesProvider = omitTypesProvider ?? throw new ArgumentNullException(nameof(omitTypesProvider));
            this.sitEventWriterRefreshableProxy = sitEventWriterRefreshableProxy ?? throw new ArgumentNullException(nameof(sitEventWriterRefreshableProxy));
        }

        public void ExecuteCollect(
            object configuration,
            ItemKey itemKey,
            string tempDirectoryPath,
            ICollectLog log,
            ICancellationToken cancellationToken)
        {
            // The `as` cast yields null for a null or differently typed argument, so both cases
            // end in the ArgumentException.
            var collectConfiguration = configuration as CollectConfiguration ?? throw new ArgumentException("Argument must be type of 'CollectConfiguration'");

            try
            {
                sitEventWriterRefreshableProxy.Refresh();
            }
            catch (Exception exception)
            {
                // A failed refresh is only logged as a warning, and collection continues with the
                // proxy as it is.
                log.CollectWarningHasOccured($"Can't refresh SIT event source name{Environment.NewLine}{exception.Message}");
            }

            // The omit lists are edited on this clone below rather than on the caller's object.
            var configurationCopy = collectConfiguration.Clone() as CollectConfiguration;
            // This local source exists because the consumer and collector take a token of its
            // type, while the caller supplies an ICancellationToken that only exposes a wait
            // handle.
            using (var linkedCancellationTokenSource = new CancellationTokenSource())
            using (var controller = new CollectConsumer(tempDirectoryPath, linkedCancellationTokenSource.Token))
            {
                // Starts as null so the finally block can skip Unregister when registration itself
                // throws.
                RegisteredWaitHandle registreredcancellationWaitHandle = null;
                try
                {
                    // When the caller's handle is signalled, the callback cancels the local
                    // source; the infinite timeout means it never fires on a timeout, and
                    // executeOnlyOnce is true.
                    registreredcancellationWaitHandle = ThreadPool.RegisterWaitForSingleObject(
                    cancellationToken.WaitHandle,
                    (object state, bool timedOut) =>
                    {
                        linkedCancellationTokenSource.Cancel();
                    },
                    new object(),
                    Timeout.InfiniteTimeSpan,
                    true);

                    // Clearing first makes the provider values replace any configured entries
                    // instead of being appended to them.
                    configurationCopy.SitConfiguration.OmitPaths.Clear();
                    configurationCopy.SitConfiguration.OmitTypes.Clear();

                    configurationCopy.SitConfiguration.OmitPaths.AddRange(omitPathsProvider.Get().ToList());
                    configurationCopy.SitConfiguration.OmitTypes.AddRange(omitTypesProvider.Get().ToList());

                    var configurationDescription = ReflectionLogger.GetObjectPublicPropertiesDescription(
                        configurationCopy, typeof(CollectConfiguration));

                    tracerProvider.Get(itemKey).Info($"SqlaSnapshotCollectorHost.ExecuteCollect: wait on ExecuteCollect{Environment.NewLine}{configurationDescription}");

                    // Blocks until collection ends; the container id and item name identify the
                    // item to the collector.
                    new SnapshotCollector(configurationCopy, controller, new CollectedLogWrapperStatus(log), itemKey.Container.Id.ToString(), itemKey.Name, linkedCancellationTokenSource.Token).Collect();
                }
                finally
                {
                    // Stops the wait registration before the using blocks dispose the local source
                    // and consumer.
                    registreredcancellationWaitHandle?.Unregister(null);
                }
            }
        }
    }
}
