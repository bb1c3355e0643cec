/*
 * List helpers for set-style content comparison and for rotation by an offset.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Common.Services
{
    public static class ListExtensions
    {
        public static bool ContentEquals<T>(this List<T> a, List<T> b)
        {
            ThrowHelper.ThrowIfNull(a, ExceptionMsg.ThereIsANullListArgument);
            ThrowHelper.ThrowIfNull(b, ExceptionMsg.ThereIsANullListArgument);

            // Except compares distinct elements, so order and counts are ignored: [1, 1, 2] equals
            // [2, 1].
            return !a.Except(b).Any() && !b.Except(a).Any();
        }

        public static bool ContentEquals<T>(this List<T> a, List<T> b, IEqualityComparer<T> comparer)
        {
            ThrowHelper.ThrowIfNull(a, ExceptionMsg.ThereIsANullListArgument);
            ThrowHelper.ThrowIfNull(b, ExceptionMsg.ThereIsANullListArgument);

            return !a.Except(b, comparer).Any() && !b.Except(a, comparer).Any();
        }

        public static List<T> ShiftLeft<T>(this List<T> list, int offset)
        {
            // An offset at or past Count returns the same list instance; otherwise a new list is
            // built. Example: [a, b, c, d] with offset 1 gives [b, c, d, a].
            if (list.Count <= offset)
                return list;

            var result = list.GetRange(offset, list.Count - offset);
            result.AddRange(list.GetRange(0, offset));
            return result;
        }

        public static List<T> ShiftRight<T>(this List<T> list, int offset)
        {
            // The same bounds rule applies; [a, b, c, d] with offset 1 gives [d, a, b, c]. A
            // negative offset makes GetRange throw.
            if (list.Count <= offset)
                return list;

            var result = list.GetRange(list.Count - offset, offset);
            result.AddRange(list.GetRange(0, list.Count - offset));
            return result;
        }
    }
}
