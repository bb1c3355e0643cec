/*
 * Counts the objects whose type is Web among all those put and ignores every other type; the
 * sequence overload applies the same test to each item.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.Spa.Sit.MetricCalculator.SitesCount
{
    internal class WebSitesCountCalculator : IWebSitesCountCalculator
    {
        private int count;

        public void Put(SPObject obj)
        {
            // For example, putting one Web object and two non-Web objects leaves the count at 1.
            if (obj.Type == ObjectType.Web)
            {
                ++count;
            }
        }

        public void Put(IEnumerable<SPObject> data)
        {
            foreach (SPObject obj in data)
            {
                Put(obj);
            }
        }

        public int Calculate()
        {
            return count;
        }
    }
}
