/*
 * Keyed buffer of bounded size over an OrderedHashtable, whose First key is the one removed when
 * room is needed. Push makes room for a new key by dropping keys from the First end, while Set
 * refuses a new key once the buffer is full. Both just update the value when the key is already
 * present.
 */
namespace SCMLib.Streams.Util
{
    using System.Collections.Generic;

    public class HashedBuffer<TKey, TValue>
    {
        private OrderedHashtable<TKey, TValue> queue;

        private int maxBufferSize;

        public HashedBuffer(int maxBufferSize)
        {
            this.maxBufferSize = maxBufferSize;
            this.queue = new OrderedHashtable<TKey, TValue>();
        }

        public HashedBuffer(int maxBufferSize, IEqualityComparer<TKey> comparer)
        {
            this.maxBufferSize = maxBufferSize;
            this.queue = new OrderedHashtable<TKey, TValue>(comparer);
        }

        public TKey First
        {
            get { return this.queue.First; }
        }

        public TKey Last
        {
            get { return this.queue.Last; }
        }

        public int Size
        {
            get { return this.queue.Count; }
        }

        public int MaxSize
        {
            get { return this.maxBufferSize; }
        }

        public IEnumerable<TKey> Buffer
        {
            get { return this.queue.Keys; }
        }

        /// <summary>
        /// Subclasses can replace the underlying table; maxBufferSize is not checked against the
        /// new table's count.
        /// </summary>
        protected OrderedHashtable<TKey, TValue> Queue
        {
            get { return this.queue; }
            set { this.queue = value; }
        }

        /// <summary>
        /// Existing keys cause no eviction; for a new key with maxBufferSize 3 and three keys held,
        /// RemoveKeysGreatThen(2) removes the First key once, and adding the new key brings the
        /// count back to three.
        /// </summary>
        public void Push(TKey key, TValue value)
        {
            if (!this.queue.Contains(key))
            {
                if (this.queue.Count == this.maxBufferSize)
                {
                    this.RemoveKeysGreatThen(this.maxBufferSize - 1);
                }
            }

            this.queue.Set(key, value);
        }

        public void Set(TKey key, TValue value)
        {
            if (!this.queue.Contains(key))
            {
                // Unlike Push, a full buffer given a new key raises ArgumentException, carrying
                // the current count and MaxSize.
                if (this.queue.Count == this.MaxSize)
                {
                    throw new System.ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, y.di(-1392327994), this.queue.Count, this.MaxSize));
                }
            }

            this.queue.Set(key, value);
        }

        public void Remove(TKey key)
        {
            this.queue.Remove(key);
        }

        public bool Contains(TKey key)
        {
            return this.queue.Contains(key);
        }

        public TValue Get(TKey key)
        {
            return this.queue.Get(key);
        }

        public TKey GetKeyAt(int index)
        {
            return this.queue.GetKeyAt(index);
        }

        /// <summary>
        /// Очистить буффер.
        /// </summary>
        public void Clear()
        {
            this.queue.Clear();
        }

        /// <summary>
        /// Removes the First key repeatedly until at most index keys remain.
        /// </summary>
        private void RemoveKeysGreatThen(int index)
        {
            while (this.queue.Count > index)
            {
                this.queue.Remove(this.queue.First);
            }
        }

        private void ResizeBuffer()
        {
            this.RemoveKeysGreatThen(this.maxBufferSize);
        }
    }
}
