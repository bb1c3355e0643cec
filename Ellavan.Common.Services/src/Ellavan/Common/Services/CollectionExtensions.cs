/*
 * Adds each item to any ICollection in enumeration order, through the collection's own Add.
 */
using System.Collections.Generic;

namespace Ellavan.Common.Services
{
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }
    }
}
