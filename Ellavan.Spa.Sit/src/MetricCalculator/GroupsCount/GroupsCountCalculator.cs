/*
 * Counts the groups it is given, one per group with duplicates included, and returns the running
 * total from Calculate.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common.Consumer;
using SpObject = Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection.SPGroup;

namespace Ellavan.Spa.Sit.MetricCalculator.GroupsCount
{
    internal class GroupsCountCalculator : IGroupsCountCalculator
    {
        private int groupsCount;

        public int Calculate()
        {
            return groupsCount;
        }

        public void Put(SpObject obj)
        {
            ++groupsCount;
        }

        public void Put(IEnumerable<SpObject> obj)
        {
            // Count() may walk the whole sequence to get its length, so a lazy sequence is
            // enumerated here.
            groupsCount += obj.Count();
        }
    }
}
