/*
 * Merges several enumerators into one sequence by repeatedly yielding the smallest value currently
 * at the head of any source, so sorted inputs produce one sorted output. Each source is advanced
 * once up front, and its current value is stored twice: in a sorted buffer that finds the next
 * value, and in a value-to-source map that finds which source to advance after yielding it.
 * Sources are disposed together with the merger.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SCMLib.Streams.Util.Readers
{
    class EnumeratorMerger<T> : IEnumerator<T>
    {
        private List<IEnumerator<T>> srcList = new List<IEnumerator<T>>();
        /// <summary>
        /// Maps each buffered value to the sources currently positioned on it, first-in first-out,
        /// so the source to advance can be found from the yielded value alone.
        /// </summary>
        private Dictionary<T, List<IEnumerator<T>>> srcMapper;
        /// <summary>
        /// Holds each source's current value under the comparer's ordering; entry 0 is always the
        /// smallest pending value, and equal values share one list.
        /// </summary>
        private SortedList<T, List<T>> orderedBuffer;
        private IComparer<T> comparer;
        private T current;
        private bool isInit;

        public EnumeratorMerger(ICollection<IEnumerator<T>> readerList, IComparer<T> comparer)
        {
            srcList.AddRange(readerList);
            this.comparer = comparer;
            srcMapper = new Dictionary<T, List<IEnumerator<T>>>(srcList.Count);
            // A null comparer falls back to the default ordering of T.
            if(comparer == null)
                orderedBuffer = new SortedList<T, List<T>>();
            else orderedBuffer = new SortedList<T,List<T>>(comparer);
        }

        public T Current
        {
            get { return current; }
        }

        object IEnumerator.Current
        {
            get
            {
                return current;
            }
        }

        /// <summary>
        /// Primes every source with one MoveNext and buffers its first value; empty sources are
        /// skipped and never touched again. The isInit flag makes repeat calls, including the one
        /// from each MoveNext, do nothing.
        /// </summary>
        public void Init()
        {
            if(!isInit)
            {
                foreach(IEnumerator<T> readerElem in srcList)
                {
                    if(readerElem.MoveNext())
                    {
                        List<T> buffer;
                        if(!orderedBuffer.TryGetValue(readerElem.Current, out buffer))
                        {
                            buffer = new List<T>();
                            orderedBuffer[readerElem.Current] = buffer;
                        }
                        buffer.Add(readerElem.Current);
                        List<IEnumerator<T>> sources;
                        if(!srcMapper.TryGetValue(readerElem.Current, out sources))
                        {
                            sources = new List<IEnumerator<T>>();
                            srcMapper[readerElem.Current] = sources;
                        }
                        sources.Add(readerElem);
                    }
                }
                isInit = true;
            }
        }

        public void Reset()
        {
        }

        #region IEnumerator<T> Members
        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
        #endregion

        ~EnumeratorMerger()
        {
            Dispose(false);
        }

        #region IEnumerator Members

        /// <summary>
        /// Example: sources [1,4] and [2,3] buffer 1 and 2; calls return 1, 2, 3 and 4 in turn,
        /// each time pulling the next value from the source just used, and then false once both
        /// buffers are empty.
        /// </summary>
        public bool MoveNext()
        {
            Init();
            if(srcMapper.Count > 0)
            {
                current = orderedBuffer.Values[0][0];
                // Lookup uses the dictionary's equality for T, while the buffer uses the comparer.
                List<IEnumerator<T>> curSources = srcMapper[current];
                IEnumerator<T> curIter = curSources[0];

                // Drops the whole key when its last copy is consumed, so index 0 moves to the next
                // smallest value.
                if(orderedBuffer.Values[0].Count == 1)
                {
                    orderedBuffer.RemoveAt(0);
                }
                else
                    orderedBuffer.Values[0].RemoveAt(0);
                curSources.RemoveAt(0);
                if(curSources.Count == 0)
                    srcMapper.Remove(current);

                // An exhausted source adds nothing back and drops out of the merge.
                if(curIter.MoveNext() == true)
                {
                    List<T> iterBuffer;
                    if(!orderedBuffer.TryGetValue(curIter.Current, out iterBuffer))
                    {
                        iterBuffer = new List<T>();
                        orderedBuffer[curIter.Current] = iterBuffer;
                    }

                    iterBuffer.Add(curIter.Current);
                    List<IEnumerator<T>> iterSources;
                    if(!srcMapper.TryGetValue(curIter.Current, out iterSources))
                    {
                        iterSources = new List<IEnumerator<T>>();
                        srcMapper[curIter.Current] = iterSources;
                    }
                    iterSources.Add(curIter);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only an explicit Dispose disposes the sources; the finalizer path does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (IEnumerator<T> t in this.srcList)
                {
                    t.Dispose();
                }
            }
        }

        #endregion
    }


}
