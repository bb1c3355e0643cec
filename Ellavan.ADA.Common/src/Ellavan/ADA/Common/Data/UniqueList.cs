/*
 * Wraps a List<T> as an IList<T> whose Add skips items already present under the element type's
 * default equality, so a list filled through Add alone holds no duplicates. Reads, removal,
 * insertion, copying and enumeration pass straight to the inner list, and the indexer refuses
 * writes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ellavan.ADA.Common.Data
{
    [System.Serializable]
    public class UniqueList<T> : IList<T>, ICollection<T>, IEnumerable<T>
    {
        /// <summary>
        /// Sole state of the class; keeps items in the order they were added or inserted.
        /// </summary>
        List<T> innerList = new List<T>();

        #region IList<T> Members

        public int IndexOf(T item)
        {
            return innerList.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            innerList.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            innerList.RemoveAt(index);
        }

        public T this[int index]
        {
            get
            {
                return innerList[index];
            }
            set
            {
                // Replacing an element by index is refused outright, so an assignment cannot bring
                // in a duplicate.
                throw new System.NotSupportedException();
            }
        }

        #endregion

        #region ICollection<T> Members

        public void Add(T item)
        {
            // Contains is a linear scan, making each Add O(n); adding 5 to [3, 5] leaves [3, 5]
            // unchanged, and the caller is not told the item was skipped.
            if (!Contains(item))
                innerList.Add(item);
        }

        public void Clear()
        {
            innerList.Clear();
        }

        public bool Contains(T item)
        {
            return innerList.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            innerList.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return innerList.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                // Forwards the inner List's value, which is false, so callers see a writable
                // collection.
                return ((ICollection<T>)innerList).IsReadOnly;
            }
        }

        public bool Remove(T item)
        {
            return innerList.Remove(item);
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            // The cast boxes the List<T> enumerator; changing the list during enumeration makes
            // MoveNext throw InvalidOperationException.
            return (IEnumerator<T>)innerList.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return (System.Collections.IEnumerator)innerList.GetEnumerator();
        }

        #endregion

        public ReadOnlyCollection<T> AsReadOnly()
        {
            return innerList.AsReadOnly();
        }
    }
}
