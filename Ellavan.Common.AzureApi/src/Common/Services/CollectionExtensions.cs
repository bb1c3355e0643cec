// Written from its caller (PasswordAuthorizationManager).
using System.Collections.Generic;

namespace Ellavan.Common.AzureApi
{
    internal static class CollectionExtensions
    {
        public static bool IsCollectionNullOrEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }
    }
}
