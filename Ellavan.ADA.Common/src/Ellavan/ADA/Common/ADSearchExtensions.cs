/*
 * Adds a SearchResult extension that casts a named property's first value to T, returning default
 * when the property is absent.
 */
using System.DirectoryServices;
using System.Linq;

namespace Ellavan.ADA.Common
{
    public static class ADSearchExtensions
    {

        public static T GetProperty<T>(this SearchResult searchResult, string PropertyName)
        {
            if (searchResult.Properties.Contains(PropertyName))

                return (T)searchResult.Properties[PropertyName][0];

            return default(T);
        }
    }
}
