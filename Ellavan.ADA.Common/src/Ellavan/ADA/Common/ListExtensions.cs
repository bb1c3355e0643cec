/*
 * List helpers for removing matching items, appending from typed or non-generic collections, and
 * sorting an IList with a non-generic comparer.
 */
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.ADA.Common
{
    public static class ListExtensions
    {
        /// <summary>
        /// Walks backwards so that RemoveAt never shifts an element not yet visited; the returned
        /// items therefore come in reverse of their original order. A null match throws
        /// ArgumentException.
        /// </summary>
        public static List<T> FindAllAndRemove<T>(this List<T> list, System.Predicate<T> match)
        {
            if (match == null)
            {
                throw new System.ArgumentException();
            }
            List<T> foundItems = new List<T>();
            for (int i = list.Count -1 ; i >= 0; i--)
            {
                if (match(list[i]))
                {
                    foundItems.Add(list[i]);
                    list.RemoveAt(i);
                }
            }
            return foundItems;
        }

        public static void AddRange<T>(this List<T> list, ICollection arrayList)
        {
            foreach (T item in arrayList)
                list.Add(item);
        }

        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                list.Add(item);
            }
        }

        public static void AddRangeWithClearSource<T>(this IList<T> list, IList<T> sourceList)
        {
             AddRange(list, sourceList);
            sourceList.Clear();

        }

        /// <summary>
        /// Sorts in place through ArrayList.Adapter, which needs the list to implement non-generic
        /// IList as well; otherwise the cast throws InvalidCastException.
        /// </summary>
        public static void Sort<T>(this IList<T> list, IComparer comparer)
        {
            ArrayList.Adapter((IList)list).Sort(comparer);
        }
    }
}
