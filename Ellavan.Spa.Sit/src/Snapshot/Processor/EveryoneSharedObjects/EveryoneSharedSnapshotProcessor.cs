/*
 * Builds per-site-collection "everyone shared" post metrics from a snapshot in two passes. Process
 * creates three empty dictionaries keyed by site collection id and hands them to one
 * PostSiteCollectionMetricCalculators instance. It then runs a common snapshot processor whose
 * context policy returns that same instance while each site collection's reader is processed.
 * After the reader is disposed, WritePostMetrics opens a writer and, for each id in the
 * everyone-folder dictionary, writes a metrics record and the folder id list.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Sit.MetricCalculator;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Sit.Snapshot.Reader;
using Ellavan.Spa.Sit.Snapshot.Writer;

namespace Ellavan.Spa.Sit.Snapshot.Processor.EveryoneSharedObjects
{
    class EveryoneSharedSnapshotProcessor : ISnapshotProcessor<ISnapshotHolder>
    {
        /// <summary>
        /// One instance is shared by every site collection, because GetSiteCollectionContext
        /// returns it after switching it to the requested id. It must be assigned before the common
        /// processor runs, since the policy delegate reads it only when called.
        /// </summary>
        private PostSiteCollectionMetricCalculators _siteCollectionMetricCalculators;
        
        public void Process(ISnapshotHolder snapshotHolder)
        {
            // The dictionaries start empty and reach other code only through Create.
            // WritePostMetrics reads them after the read pass, so whatever they hold then is what
            // gets written.
            IDictionary<int, int> everyoneFolders = new Dictionary<int, int>();
            IDictionary<int, int> listItems = new Dictionary<int, int>();
            IDictionary<int, IList<int>> folders = new Dictionary<int, IList<int>>();

            this._siteCollectionMetricCalculators = Create(everyoneFolders, listItems, folders);

            var everyoneSharedCommonSnapshotProcessor = Create();

            // The reader is disposed at the end of this block, before WritePostMetrics opens a
            // writer on the same holder, so reading and writing never overlap.
            using (var snapshotReader = snapshotHolder.GetReader<ISnapshotReader>())
            {
                // The common snapshot must be processed first, because the site collections
                // enumerated below come from this processor afterwards.
                everyoneSharedCommonSnapshotProcessor.Process(snapshotReader.GetCommonSnapshotReader());

                foreach (var siteCollection in everyoneSharedCommonSnapshotProcessor.GetSiteCollections())
                {
                    var siteCollectionSnapshotProcessor =
                        everyoneSharedCommonSnapshotProcessor.GetSiteCollectionSnapshotProcessor(siteCollection);

                    siteCollectionSnapshotProcessor.Process(snapshotReader.GetSiteCollectionSnapshotReader(siteCollection.Id));
                }
            }

            WritePostMetrics(snapshotHolder, everyoneFolders, listItems, folders);
        }

        private void WritePostMetrics(ISnapshotHolder snapshotHolder,
            IDictionary<int, int> everyoneFolders, IDictionary<int, int> listItems,
            IDictionary<int, IList<int>> folders)
        {
            using (var writer = snapshotHolder.GetWriter<ISnapshotWriter>())
            {
                // Site collections absent from everyoneFolders are not written. Each key here must
                // also exist in listItems and folders, or the indexers below throw
                // KeyNotFoundException.
                foreach (var siteCollectionId in everyoneFolders.Keys)
                {
                    var everyoneFolderCount = everyoneFolders[siteCollectionId];
                    var listItemsCount = listItems[siteCollectionId];
                    var siteFolders = folders[siteCollectionId];

                    var postSiteCollectionMetrics = GetPostSiteCollectionMetrics(everyoneFolderCount, listItemsCount, siteFolders);

                    WriteSiteCollection(writer, siteCollectionId, postSiteCollectionMetrics, siteFolders);
                }
            }
        }

        /// <summary>
        /// The metrics consumer is disposed before the folder consumer is obtained, and each
        /// consumer comes from its own GetSiteCollectionSnapshotWriter call for the same id.
        /// </summary>
        private void WriteSiteCollection(ISnapshotWriter snapshotWriter, int siteCollectionId,
            PostSiteCollectionMetrics postSiteCollectionMetrics, IList<int> folders)
        {
            var siteCollectionSnapshotWriter = snapshotWriter.GetSiteCollectionSnapshotWriter(siteCollectionId);

            using (var metricsConsumer = GetMetricsConsumer(snapshotWriter, siteCollectionId))
            {
                metricsConsumer.Put(postSiteCollectionMetrics);
            }

            using (var folderConsumer = GetEveryoneSharedObjectsConsumer(snapshotWriter, siteCollectionId))
            {
                folderConsumer.Put(folders);
            }
        }

        private IDisposableConsumer<int> GetEveryoneSharedObjectsConsumer(ISnapshotWriter snapshotWriter,
            int siteCollectionId)
        {
            return snapshotWriter.GetSiteCollectionSnapshotWriter(siteCollectionId).GetEveryoneSharedObjectsConsumer();
        }

        /// <summary>
        /// The constructor takes the counts in a different order: list items, then everyone
        /// folders, then the folder list size. For example, 3 everyone folders, 10 list items and 4
        /// folder ids give PostSiteCollectionMetrics(10, 3, 4).
        /// </summary>
        private PostSiteCollectionMetrics GetPostSiteCollectionMetrics(int everyoneFolderCount,
            int listItemsCount, IList<int> folders)
        {
            return new PostSiteCollectionMetrics(listItemsCount, everyoneFolderCount, folders.Count);
        }

        private PostSiteCollectionMetricCalculators Create(
            IDictionary<int, int> everyoneFolders,
            IDictionary<int, int> listItems,
            IDictionary<int, IList<int>> folders)
        {
            return new PostSiteCollectionMetricCalculators(everyoneFolders, listItems, folders);
        }

        private CommonSnapshotProcessor Create()
        {
            var everyoneSharedSnapshotProcessorSettings = GetEveryoneSharedSnapshotProcessorSettings();

            return new EveryoneSharedCommonSnapshotProcessor(everyoneSharedSnapshotProcessorSettings,
                GetContextCreationPolicy());
        }

        private EveryoneSharedSnapshotProcessorSettings GetEveryoneSharedSnapshotProcessorSettings()
        {
            return new EveryoneSharedSnapshotProcessorSettings();
        }

        private IContextCreationPolicy<PostSiteCollectionMetricCalculators, int> GetContextCreationPolicy()
        {
            return new ContextCreationPolicyAdapter<PostSiteCollectionMetricCalculators, int>(CreateSiteCollectionContext);
        }

        /// <summary>
        /// No new context is made here. The shared calculators object is set to the given id and
        /// returned, so every caller holds the same object, set to whichever id was requested last.
        /// </summary>
        private PostSiteCollectionMetricCalculators GetSiteCollectionContext(int siteCollectionid)
        {
            var siteCollectionContext = this._siteCollectionMetricCalculators;

            siteCollectionContext.SetSiteCollection(siteCollectionid);
            
            return this._siteCollectionMetricCalculators;
        }

        private IDisposableConsumer<PostSiteCollectionMetrics> GetMetricsConsumer(
            ISnapshotWriter snapshotWriter, int siteCollectionId)
        {
            return snapshotWriter.GetSiteCollectionSnapshotWriter(siteCollectionId).GetPostMetricsConsumer();
        }

        private PostSiteCollectionMetricCalculators CreateSiteCollectionContext(int siteCollectionId)
        {
            return GetSiteCollectionContext(siteCollectionId);
        }
    }
}
