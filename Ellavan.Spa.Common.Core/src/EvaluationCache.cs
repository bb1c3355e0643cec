/*
 * Keeps a set of distinct items loaded from a persistent collection and uses it to filter out
 * events that were already seen. The factory builds one cache for each collection and comparer.
 * Load refills the collection from storage and rebuilds the set from it, collapsing duplicates.
 * Save replaces the collection's contents with the set before persisting.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Spa.Common.Core
{
    public class EventCacheFactory : IEventCacheFactory
    {
        public IEventCache<T> Create<T>(Data.IPersistentCollection<T> collection, IEqualityComparer<T> comparer)
        {
            return new EventCache<T>(collection, comparer);
        }
    }

    /// <typeparam name="T">Тип элемента в коллекции.</typeparam>
    public sealed class EventCache<T> : IEventCache<T>, IEventPreprocessor<T>, IDisposable
    {
        private readonly HashSet<T> m_cache;
        private readonly Data.IPersistentCollection<T> m_subject;

        public EventCache(Data.IPersistentCollection<T> subject, IEqualityComparer<T> comparer)
        {
            if (subject == null)
                throw new ArgumentNullException("subject");

            if (comparer == null)
                throw new ArgumentNullException("comparer");

            this.m_subject = subject;
            this.m_cache = new HashSet<T>(comparer);
            this.ReloadCache(subject);
        }

        /// <summary>
        /// True means the event is new. The check does not record the event, so AppendRecord must
        /// be called to suppress later duplicates.
        /// </summary>
        public bool PreprocessEvent(T source)
        {
            return !m_cache.Contains(source);
        }

        public void Remove(Func<T, bool> predicate)
        {
            m_cache.RemoveWhere(predicate.Invoke);
        }

        public void AppendRecord(T source)
        {
            if (!m_cache.Contains(source))
                m_cache.Add(source);
        }

        public void Clear()
        {
            m_cache.Clear();
        }

        public void Load()
        {
            m_subject.Load();
            ReloadCache(m_subject);
        }

        public IEnumerable<T> GetItems()
        {
            // Производится копирование, для того, чтобы предотвратить модификацию оригинальной коллекции.
            return m_cache.ToList();
        }

        public void Save()
        {
            ReloadCollection(m_subject);
            m_subject.Save();
        }

        /// <summary>
        /// Disposing the cache disposes the wrapped collection it was given.
        /// </summary>
        public void Dispose()
        {
            m_subject.Dispose();
        }

        /// <summary>
        /// Returns the live set, so later changes through the cache show up in it, and changing the
        /// cache while enumerating it throws.
        /// </summary>
        public IEnumerable<T> GetItemsCore()
        {
            return m_cache;
        }

        private void ReloadCache(IEnumerable<T> subject)
        {
            m_cache.Clear();

            subject.ForEach(this.AppendRecord);
        }

        private void ReloadCollection(ICollection<T> subject)
        {
            subject.Clear();

            m_cache.ForEach(subject.Add);
        }
    }
}
