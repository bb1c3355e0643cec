// Written from their callers (120, 145, 172): small value and factory types of Ellavan.Spa.Common
// that stand nowhere else in the tree.
namespace Ellavan.Spa.Common
{
    /// <summary>Creates a T from a context (note the order: the product first, then the context).</summary>
    public interface IContextCreationPolicy<out T, in TContext>
    {
        T Create(TContext context);
    }

    /// <summary>Two values handed back together.</summary>
    public class Pair<TFirst, TSecond>
    {
        private readonly TFirst first;
        private readonly TSecond second;

        public Pair(TFirst first, TSecond second)
        {
            this.first = first;
            this.second = second;
        }

        public TFirst GetFirst() => first;

        public TSecond GetSecond() => second;
    }

    /// <summary>A range with inclusive bounds; a null bound is open.</summary>
    public class Range<T>
    {
        public T Min { get; set; }

        public T Max { get; set; }
    }
}
