/*
 * Keeps key-value pairs in a dictionary for lookup and threads the same nodes onto a doubly linked
 * list that records first-insertion order. Set appends new keys at the tail and updates existing
 * ones in place, Remove unlinks a node and drops it from the dictionary, and GetKeyAt walks the
 * list from the head. The dictionary and the list must hold the same nodes, including in
 * subclasses that use the protected accessors.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.Streams.Util {
    public class OrderedHashtable<TKey, TValue> {
        protected class LinkedKeyValue {
            TKey key;
            TValue val;
            LinkedKeyValue prev;
            LinkedKeyValue next;

            public LinkedKeyValue(TKey key, TValue value) {
                this.key = key;
                this.val = value;
            }

            public TValue Value { get { return this.val; } set { this.val = value; } }

            public TKey Key { get { return this.key; } }

            public LinkedKeyValue Previous { get { return this.prev; } set { this.prev = value; } }

            public LinkedKeyValue Next { get { return this.next; } set { this.next = value; } }

        }

        Dictionary<TKey, LinkedKeyValue> buffer;

        /// <summary>
        /// Head and tail of the chain; both are null exactly when the table is empty.
        /// </summary>
        LinkedKeyValue firstKeyVal;
        LinkedKeyValue lastKeyVal;

        public OrderedHashtable() {
            buffer = new Dictionary<TKey, LinkedKeyValue>();
        }

        public OrderedHashtable(IEqualityComparer<TKey> comparer) {
            this.buffer = new Dictionary<TKey, LinkedKeyValue>(comparer);
        }

        /// <summary>
        /// First and Last read the head and tail nodes, so the table must hold at least one entry.
        /// </summary>
        public TKey First { get { return firstKeyVal.Key; } }

        public TKey Last { get { return lastKeyVal.Key; } }

        public int Count { get { return buffer.Count; } }

        /// <summary>
        /// Copies the dictionary's keys into a new list, so the result is a snapshot that later
        /// changes do not affect.
        /// </summary>
        public IEnumerable<TKey> Keys {
            get { return (new List<TKey>(buffer.Keys)); }
        }

        protected Dictionary<TKey, LinkedKeyValue> Buffer {
            get { return this.buffer; }
        }

        protected LinkedKeyValue FirstKeyVal { get => this.firstKeyVal; set => this.firstKeyVal = value; }
        protected LinkedKeyValue LastKeyVal { get => this.lastKeyVal; set => this.lastKeyVal = value; }

        /// <summary>
        /// Overwriting an existing key keeps its position: with a, b, c inserted, Set(a, v) changes
        /// a's value and a stays first.
        /// </summary>
        public void Set(TKey key, TValue value) {
            LinkedKeyValue lkv;
            if (buffer.TryGetValue(key, out lkv)) {
                lkv.Value = value;
            } else {
                lkv = new LinkedKeyValue(key, value);
                if (lastKeyVal == null) {
                    firstKeyVal = lkv;
                    lastKeyVal = lkv;
                } else {
                    lastKeyVal.Next = lkv;
                    lkv.Previous = lastKeyVal;
                    lastKeyVal = lkv;
                }
            }
            buffer[key] = lkv;
        }

        /// <summary>
        /// Relinks the neighbours around the node and moves the head or tail when the node sits at
        /// either end; a missing key is ignored.
        /// </summary>
        public void Remove(TKey key) {
            LinkedKeyValue lkv;
            if (buffer.TryGetValue(key, out lkv)) {
                if (lkv.Next == null) {
                    lastKeyVal = lkv.Previous;
                } else {
                    lkv.Next.Previous = lkv.Previous;
                }
                if (lkv.Previous == null) {
                    firstKeyVal = lkv.Next;
                } else {
                    lkv.Previous.Next = lkv.Next;
                }
                buffer.Remove(key);
            }
        }

        public bool Contains(TKey key) {
            return buffer.ContainsKey(key);
        }

        public TValue Get(TKey key) {
            LinkedKeyValue lkv;
            if (buffer.TryGetValue(key, out lkv)) {
                return (lkv.Value);
            }
            throw new ArgumentOutOfRangeException("key");
        }

        /// <summary>
        /// Follows index links from the head, so cost grows with index, and index must lie in
        /// 0..Count-1. With a, b, c inserted, GetKeyAt(2) follows two Next links to c.
        /// </summary>
        public TKey GetKeyAt(int index) {
            if (index >= buffer.Count) {
                throw new ArgumentOutOfRangeException("index");
            }
            var lkv = firstKeyVal;
            for (var i = 0; i != index; i++) {
                lkv = lkv.Next;
            }
            return lkv.Key;
        }

        public void Clear() {
            buffer.Clear();

            firstKeyVal = null;
            lastKeyVal = null;
        }
    }
}
