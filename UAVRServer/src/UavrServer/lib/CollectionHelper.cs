// Missing from the tree: written from its callers (ManagedObjectCollection,
// ComputerCollectionReconfigurator).
using System.Collections.Generic;
using System.Linq;

namespace UavrServer.lib
{
    public static class CollectionHelper
    {
        /// <summary>
        /// Splits two sets: the items of current that target lacks (to remove), the items of current
        /// that target has too (common), and the items of target that current lacks (to add), each in
        /// its set's order. The comparer decides equality (the default one when none is given).
        /// </summary>
        public static void DetermineStringSetDifference<T>(IEnumerable<T> current, IEnumerable<T> target,
            out T[] toRemove, out T[] common, out T[] toAdd, IEqualityComparer<T> comparer = null)
        {
            comparer = comparer ?? EqualityComparer<T>.Default;
            var currentList = current.ToList();
            var targetSet = new HashSet<T>(target, comparer);
            var currentSet = new HashSet<T>(currentList, comparer);
            toRemove = currentList.Where(x => !targetSet.Contains(x)).ToArray();
            common = currentList.Where(x => targetSet.Contains(x)).ToArray();
            toAdd = target.Where(x => !currentSet.Contains(x)).Distinct(comparer).ToArray();
        }
    }
}
