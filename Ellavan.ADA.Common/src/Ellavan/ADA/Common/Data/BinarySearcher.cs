/*
 * Sorts its own list of the given items once with the supplied comparer and answers equality
 * lookups on it by binary search. Search widens a hit to every neighbouring element that the
 * comparer deems equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ADA.Common.Data
{
    /// <summary>
    /// Give access to binary search algorithm
    /// </summary>
    public class BinarySearcher<T>
    {
        private List<T> _items = new List<T>();
        private IComparer<T> _comparer = null;

        /// <summary>
        /// Create object
        /// </summary>
        /// <param name="items">List with items for searching</param>
        /// <param name="comparer">Comparer</param>
        public BinarySearcher(IEnumerable<T> items, IComparer<T> comparer)
        {
            _comparer = comparer;

            _items.AddRange(items);
            // A null comparer sorts by Comparer<T>.Default. Later changes to the source sequence
            // do not reach this list, and a null sequence makes AddRange throw.
            _items.Sort(comparer);
        }

        /// <summary>
        /// Search first instance from list
        /// </summary>
        public T SearchFirstOrDefault(T item)
        {
            // With duplicates, BinarySearch returns whichever equal element it lands on, which
            // need not have the lowest index; an empty list gives default(T).
            int index = _items.BinarySearch(item, _comparer);

            if (index < 0)
                return default(T);

            return _items[index];
        }

        /// <summary>
        /// Search all instance from list
        /// </summary>
        public IList<T> Search(T item)
        {
            List<T> list = new List<T>();

            int index = _items.BinarySearch(item, _comparer);
            if (index >= 0)
            {
                list.Add(_items[index]);

                list.AddRange(GetSimilarItems(_items, _comparer, index));
            }

            return list;
        }

        private static IEnumerable<T> GetSimilarItems(IList<T> items, IComparer<T> comparer, int index)
        {
            List<T> list = new List<T>();
            // Matches the Comparer<T>.Default fallback that Sort and BinarySearch apply to a null
            // comparer, so the scans follow the same order as the sort.
            comparer = comparer ?? Comparer<T>.Default;

            for (int i = index + 1; i < items.Count; ++i)
            {
                if (comparer.Compare(items[i], items[index]) != 0)
                {
                    break;
                }

                list.Add(items[i]);
            }

            for (int i = index - 1; i >= 0; --i)
            {
                if (comparer.Compare(items[i], items[index]) != 0)
                {
                    break;
                }

                list.Add(items[i]);
            }

            return list;
        }
    }
}
