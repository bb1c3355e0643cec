/*
 * Returns the elements after the first one that fails the predicate; with 1, 2, 3, 4 and x < 2 it
 * yields 3 and 4.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Common.Services
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<TSource> TakeAfter<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            return source.SkipWhile(predicate).Skip(1);
        }
    }
}
