/*
 * Thread-safe dictionary wrapper in which every read and write takes a lock on the inner map. Keys
 * and stored values must be non-null, and a missing key on Get raises an error instead of
 * returning a default. Subclasses can reach the map directly but must take the same lock to stay
 * consistent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ellavan.Common.Sit.Configuration
{
    public class LockableMapWrapper<TKey, TValue> : ILockableMap<TKey, TValue>
    {
        protected readonly IDictionary<TKey, TValue> map;

        public LockableMapWrapper()
        {
            this.map = new Dictionary<TKey, TValue>();
        }

        public TValue Get(TKey key)
        {
            Throw.IfNull(key, nameof(key));
            lock (this.map)
            {
                if (this.map.ContainsKey(key))
                {
                    return this.map[key];
                }
            }

            // Reached only when the key was absent. Throwing after the lock is released keeps the
            // exception out of the locked section.
            throw new ArgumentException($"No key '{key}'");
        }

        public void Set(TKey key, TValue value)
        {
            Throw.IfNull(key, nameof(key));
            Throw.IfNull(value, nameof(value));
            lock (this.map)
            {
                // Set acts as an upsert: an existing key is overwritten and a new key is added, so
                // it never fails on duplicates.
                if (this.map.ContainsKey(key))
                {
                    this.map[key] = value;
                }
                else
                {
                    this.map.Add(key, value);
                }
            }
        }

        public void Remove(TKey key)
        {
            Throw.IfNull(key, nameof(key));
            lock (this.map)
            {
                if (this.map.ContainsKey(key))
                {
                    this.map.Remove(key);
                }
            }
        }

        public void RemoveNonexistentKeys(ICollection<TKey> existKeys)
        {
            // A null collection leaves the map unchanged. An empty collection, by contrast,
            // removes every key.
            if (existKeys == null)
            {
                return;
            }

            lock (this.map)
            {
                // ToList copies the keys to drop before any removal, because removing from the
                // dictionary while its Keys view is being enumerated would invalidate the
                // enumeration.
                this.map.Keys.Where(key => !existKeys.Contains(key)).ToList().ForEach(key => this.map.Remove(key));
            }
        }

        public bool ContainsKey(TKey key)
        {
            lock (this.map)
            {
                return this.map.ContainsKey(key);
            }
        }

        public override string ToString()
        {
            if (this.map == null)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            lock (this.map)
            {
                foreach (var item in this.map)
                {
                    sb.AppendLine(item.Key + ": " + item.Value);
                }
            }
            return sb.ToString();
        }
    }
}
