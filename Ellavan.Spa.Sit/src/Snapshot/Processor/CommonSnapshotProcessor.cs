/*
 * Base for processors fed a common snapshot reader; subclasses enumerate site collections and
 * create a site collection processor for each SiteCollection they are given.
 */
using System.Collections.Generic;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Sit.Snapshot.Reader;

namespace Ellavan.Spa.Sit.Snapshot.Processor
{
    abstract class CommonSnapshotProcessor : SnapshotProcessor<ICommonSnapshotReader>
    {
        public abstract ISiteCollectionSnapshotProcessor GetSiteCollectionSnapshotProcessor(SiteCollection siteCollection);

        public abstract IEnumerable<SiteCollection> GetSiteCollections();
    }
}
