/*
 * Keeps per-site-collection tallies in three dictionaries owned by the caller. SetSiteCollection
 * opens a zeroed entry for a site collection id and makes it current, and the three consumers then
 * add to the entries for that current id. SetSiteCollection has to run for an id before any item
 * for it is consumed, and only once per id.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Sit.MetricCalculator.DocumentsCount;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.Spa.Sit.MetricCalculator
{
    internal class PostSiteCollectionMetricCalculators
    {
        private IDictionary<int, int> listItemsCount;
        private IDictionary<int, int> documentsCount;
        private IDictionary<int, IList<int>> siteEveryoneSharedObjects;
        /// <summary>
        /// Zero until SetSiteCollection is first called; every consumer writes under this id.
        /// </summary>
        private int currentSiteCollectionId;

        public PostSiteCollectionMetricCalculators(
            IDictionary<int, int> listItemsCount,
            IDictionary<int, int> documentsCount,
            IDictionary<int, IList<int>> siteEveryoneSharedObjects)
        {
            this.listItemsCount = listItemsCount;
            this.documentsCount = documentsCount;
            this.siteEveryoneSharedObjects = siteEveryoneSharedObjects;

            // Each call reads and writes the entry for the current id, so the indexer throws
            // KeyNotFoundException if SetSiteCollection was not called for it.
            ListItemsCountConsumer = new DocumentsCount.ActionConsumer<SPObject>(item =>
            {
                int id = currentSiteCollectionId;

                int count = this.documentsCount[id];

                this.documentsCount[id] = count + 1;
            });

            DocumentsCountConsumer = new DocumentsCount.ActionConsumer<SPObject>(ProcessDocument);

            EveryoneSharedObjectsCalculator = new DocumentsCount.ActionConsumer<int>(ProcessEveryoneSharedObjects);
        }

        public IConsumer<SPObject> ListItemsCountConsumer { get; }

        public IConsumer<SPObject> DocumentsCountConsumer { get; }

        public IConsumer<int> EveryoneSharedObjectsCalculator { get; }

        public void SetSiteCollection(int siteCollectionId)
        {
            currentSiteCollectionId = siteCollectionId;
            // IDictionary.Add throws on an existing key, so calling this twice for the same id
            // fails.
            listItemsCount.Add(siteCollectionId, 0);
            documentsCount.Add(siteCollectionId, 0);
            siteEveryoneSharedObjects.Add(siteCollectionId, new List<int>());
        }

        private void ProcessDocument(SPObject spObject)
        {
            int id = currentSiteCollectionId;

            int currentCount = listItemsCount[id];

            listItemsCount[id] = currentCount + 1;
        }

        /// <summary>
        /// Ids are appended to a list, so an object sent twice appears twice.
        /// </summary>
        private void ProcessEveryoneSharedObjects(int objectId)
        {
            siteEveryoneSharedObjects[currentSiteCollectionId].Add(objectId);
        }
    }
}
