/*
 * Filters keys against an IDataMap, keeping only those for which the map reports zero items. The
 * two Filter overloads that return sequences are lazy, while FilterList and the ICollection
 * overload remove entries from the caller's collection in place.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace Ellavan.Common.Services
{
    public class DataMapUtils
    {
        public static IEnumerable<string> Filter<T>(IEnumerable<SecurityIdentifier> list, IDataMap<string, T> map)
        {
            // filter groups
            return list
              .Where(s => map.ItemsCount(s.Value) == 0)
              .Select(s => s.Value);
        }

        public static IEnumerable<string> Filter<T>(IEnumerable<string> list, IDataMap<string, T> map)
        {
            // filter groups
            return list
              .Where(s => map.ItemsCount(s) == 0);
        }

        public static void FilterList<T>(IList<SecurityIdentifier> list, IDataMap<string, T> map)
        {
            // Walking backwards keeps the indexes of unvisited items valid after RemoveAt.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                var group = list[i];
                if (map.ItemsCount(group.Value) != 0)
                {
                    list.RemoveAt(i);
                }
            }
        }

        public static void Filter<T>(ICollection<string> collection, IDataMap<string, T> map)
        {
            // ToList takes a snapshot first, because removing from a standard collection while
            // enumerating it throws.
            foreach (var itemForRemove in collection.Where(s => map.ItemsCount(s) != 0).ToList())
            {
                collection.Remove(itemForRemove);
            }
        }
    }
}
