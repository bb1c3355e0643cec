/*
 * Reports whether any object passed to Put, other than the site collection whose Id was given, has
 * unique permissions. Calculate returns that latched flag at any time.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.MetricCalculator.BreakInheritance
{
    internal class BreakInheritanceSiteCollectionCalculator : IBreakInheritanceSiteCollectionCalculator
    {
        private readonly int siteCollectionId;
        private bool hasAnyUnique;

        public BreakInheritanceSiteCollectionCalculator(int siteCollectionId)
        {
            this.siteCollectionId = siteCollectionId;
        }

        public void Put(SpoObject item)
        {
            // The flag only ever moves from false to true, so a unique list followed by inheriting
            // items still yields true. An empty input leaves it false.
            this.hasAnyUnique = this.hasAnyUnique || (item.Id != this.siteCollectionId && item.HasUniquePermissions);
        }

        public void Put(IEnumerable<SpoObject> item)
        {
            foreach (var obj in item)
            {
                this.Put(obj);
            }
        }

        public bool Calculate()
        {
            return this.hasAnyUnique;
        }
    }
}
