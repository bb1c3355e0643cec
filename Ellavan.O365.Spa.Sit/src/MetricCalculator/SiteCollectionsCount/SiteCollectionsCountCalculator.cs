/*
 * Counts site collections by tallying how many are put, without inspecting them, and Calculate
 * returns the running total.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Common.Consumer;

namespace Ellavan.O365.Spa.Sit.MetricCalculator.SiteCollectionsCount
{
    internal class SiteCollectionsCountCalculator : ISiteCollectionsCountCalculator
    {
        private int mCount;

        #region ISiteCollectionsCountCalculator implementation

        public void Put(SiteCollection obj)
        {
            mCount++;
        }

        public void Put(IEnumerable<SiteCollection> objects)
        {
            // Count() enumerates the whole sequence once, and a null sequence throws
            // ArgumentNullException.
            mCount += objects.Count();
        }

        #endregion

        #region IMetricCalculator<int> implementation

        public int Calculate()
        {
            return mCount;
        }

        #endregion
    }
}
