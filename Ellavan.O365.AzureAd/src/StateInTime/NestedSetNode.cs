/*
 * Generic holder pairing an item of type T with a long identifier.
 */
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd.StateInTime
{
    internal class NestedSetNode<T>
    {
        public T Item { get; set; }

        public long Id { get; set; }
    }
}
