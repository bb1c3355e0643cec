// Written from its caller (LruCache): a key and its value, as one entry of the cache's queue.
namespace Ellavan.Common.MicrosoftGraph
{
    public class IdentityPair<K, V>
    {
        public readonly K k;
        public readonly V v;

        public IdentityPair(K k, V v)
        {
            this.k = k;
            this.v = v;
        }
    }
}
