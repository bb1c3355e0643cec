using System.Collections;

namespace Ellavan.Common.Services
{
    internal static class CollectionHelper
    {
        public static bool IsNonEmptyCollection(ICollection collection)
        {
            return collection != null && collection.Count > 0;
        }
    }
}
