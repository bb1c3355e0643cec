/*
 * Treats every pair of values as equal, returning zero for any inputs.
 */
using System.Collections.Generic;
namespace Ellavan.Common.Sit.Comparer
{
    public class UnorderedComparer<T> : IComparer<T>
    {
        public int Compare(T x, T y)
        {
            return 0;
        }
    }
}
