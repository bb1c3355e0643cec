using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.ExchangeOnline
{
    /// <summary>Lost from the tree; written from its caller (ExchangeOnlineChangeToNodeConverter), as 102 has it.</summary>
    internal static class CollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) => items == null || !items.Any();
    }
}
