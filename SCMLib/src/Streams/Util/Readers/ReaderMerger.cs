/*
 * Combines several sources of T into one reader by keeping a copy of the source list and, on each
 * enumeration, passing a fresh enumerator from every source, plus an optional comparer, to
 * EnumeratorMerger.
 */
using System.Collections;
using System.Collections.Generic;

namespace SCMLib.Streams.Util.Readers
{
    internal class ReaderMerger<T> : IReader<T>

    {
        private IComparer<T> comparer;
        /// <summary>
        /// Filled by copying in the constructors, so later changes to the caller's collection do
        /// not change which sources are merged.
        /// </summary>
        private ICollection<IEnumerable<T>> readerList;



        public ReaderMerger(ICollection<IEnumerable<T>> readerList, IComparer<T> comparer)
            : this(readerList)
        {
            this.comparer = comparer;
        }

        public ReaderMerger(ICollection<IReader<T>> readerList, IComparer<T> comparer)
            : this(readerList)
        {
            this.comparer = comparer;
        }

        /// <summary>
        /// Constructors without a comparer leave it null, and that null is passed on to
        /// EnumeratorMerger.
        /// </summary>
        public ReaderMerger(ICollection<IEnumerable<T>> readerList)
        {
            this.readerList = new List<IEnumerable<T>>(readerList);
        }
        public ReaderMerger(ICollection<IReader<T>> readerList)
        {

            this.readerList = new List<IEnumerable<T>>();
            foreach (IEnumerable<T> reader in readerList)
            {
                this.readerList.Add(reader);

            }
        }

        public IEnumerator<T> GetEnumerator()
        {

            // New enumerators are created on every call, so each enumeration starts all sources
            // afresh and separate enumerations share no position.
            List<IEnumerator<T>> enumlist = new List<IEnumerator<T>>();
            foreach (IEnumerable<T> reader in readerList)
            {
                enumlist.Add(reader.GetEnumerator());

            }
            return new EnumeratorMerger<T>(enumlist, comparer);

        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
