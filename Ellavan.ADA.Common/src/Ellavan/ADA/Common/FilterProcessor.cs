/*
 * Filters a list in place, removing every item the filter rejects, and returns that same list; a
 * null filter leaves it unchanged.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.Common
{
    public static class FilterProcessor
    {
        public static List<T> FilterObjects<T>(List<T> objects, IFilter<T> filter)
        {
            if (objects != null)
            {
                if (objects.Count > 0 && filter != null)
                {
                    objects.RemoveAll(t => !filter.Filter(t));
                }
            }
            return objects;
        }
    }
}
