/*
 * Reports whether any object other than the root web has unique permissions.
 */
namespace Ellavan.Spa.Sit.MetricCalculator.BreakInheritanceSiteCollectionCount
{
    using System.Collections.Generic;
    using Ellavan.Spa.Common.Consumer;
    using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;

    class BreakInheritanceSiteCollectionCalculator : IBreakInheritanceSiteCollectionCalculator
    {
        private readonly int rootWebId;
        private bool isSiteCollectionWithUniquePermission;


        public BreakInheritanceSiteCollectionCalculator(int rootWebId)
        {
            this.rootWebId = rootWebId;
        }

        public void Put(SPObject spObject)
        {
            // Once set, the flag stays true. For example, a root web with unique permissions is
            // ignored, while a single non-root object with unique permissions makes Calculate
            // return true. With no items put, Calculate returns false.
            this.isSiteCollectionWithUniquePermission |= spObject.Id != rootWebId && spObject.HasUniquePermissions;
        }

        public void Put(IEnumerable<SPObject> items)
        {
            foreach (SPObject item in items)
            {
                Put(item);
            }
        }

        public bool Calculate()
        {
            return isSiteCollectionWithUniquePermission;
        }
    }
}
