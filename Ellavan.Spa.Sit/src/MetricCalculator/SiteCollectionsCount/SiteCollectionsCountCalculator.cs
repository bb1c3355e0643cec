/*
 * Counts site collections as they are put, one per item with duplicates included, and returns the
 * total from Calculate.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;

namespace Ellavan.Spa.Sit.MetricCalculator.SiteCollectionsCount
{
    internal class SiteCollectionsCountCalculator : ISiteCollectionsCountCalculator
    {
        private int siteCollectionsCount;

        public void Put(SiteCollection siteCollection)
        {
            ++siteCollectionsCount;
        }

        public void Put(IEnumerable<SiteCollection> data)
        {
            // Count() may walk the whole sequence to get its length, so a lazy sequence is
            // enumerated here.
            siteCollectionsCount += data.Count();
        }

        public int Calculate()
        {
            return siteCollectionsCount;
        }
    }
}
