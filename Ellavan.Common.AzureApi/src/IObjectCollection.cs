/*
 * Result collection: the generic form holds typed objects, and the plain form exposes them untyped
 * with metadata and a next link.
 */
using System.Collections.Generic;

namespace Ellavan.Common.AzureApi
{
    public interface IObjectCollection<T> : IObjectCollection
    {
        List<T> Objects { get; set; }
    }

    public interface IObjectCollection
    {
        IEnumerable<object> CastedObjects { get; }
        string Metadata { get; set; }
        string NextLink { get; set; }
    }
}
