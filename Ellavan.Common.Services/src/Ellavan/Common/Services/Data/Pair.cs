namespace Ellavan.Common.Services.Data
{
    /// <summary>
    /// A key and its value, as LruCache keeps them in its recency list.
    /// </summary>
    public class Pair<TFirst, TSecond>
    {
        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        public TFirst First { get; }

        public TSecond Second { get; }
    }
}
