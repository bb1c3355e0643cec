/*
 * Builds a counting cache over a persistent collection that suppresses as many incoming events as
 * there are stored copies of each item. Every distinct item maps to a group holding Original, the
 * number of stored copies, and Total, the number of suppressions still left. Load and Save move
 * data between the collection and the groups. Save writes each item back Original times, so used
 * suppressions are not persisted.
 */
using Ellavan.Spa.Common.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Spa.Common.Core
{
    /// <summary>
    /// Предоставляет фабрику для создание кэш-провайдера, использующего указанную функции для подсчёта количества событий.
    /// </summary>
    public class EventCountCacheFactory : IEventCacheFactory
    {
        public IEventCache<T> Create<T>(IPersistentCollection<T> collection, IEqualityComparer<T> comparer)
        {
            return new EventCountCache<T>(collection, comparer);
        }
    }

    /// <summary>
    /// Предоставляет кэш-провайдер, использующий указанную функции для подсчёта количества событий.
    /// </summary>
    /// <typeparam name="T">Тип элемента в коллекции.</typeparam>
    internal sealed class EventCountCache<T> : IEventCache<T>, IEventPreprocessor<T>, IDisposable
    {
        private readonly IDictionary<T, CountGroup> m_cache;
        private readonly IPersistentCollection<T> m_subject;

        public EventCountCache(IPersistentCollection<T> subject, IEqualityComparer<T> comparer)
        {
            if (subject == null)
                throw new ArgumentNullException("subject");

            if (comparer == null)
                throw new ArgumentNullException("comparer");

            this.m_subject = subject;
            this.m_cache = new Dictionary<T, CountGroup>(comparer);
            this.ReloadCache(subject);
        }

        /// <summary>
        /// Example: stored items A, A give Original 2 and Total 2. The first two calls for A return
        /// false and bring Total down to 0, and the third returns true. Unknown items always return
        /// true.
        /// </summary>
        public bool PreprocessEvent(T source)
        {
            var matchedEvent = m_cache.TryGetValue(source, null);
            if (matchedEvent != null && matchedEvent.Total > 0)
            {
                --matchedEvent.Total;
                return false;
            }

            return true;
        }

        public void Remove(Func<T, bool> source)
        {
            m_cache.RemoveWhere(source);
        }

        /// <summary>
        /// A new item starts with both counts at 1. A repeat raises both counts, so appending after
        /// suppressions also restores one suppression.
        /// </summary>
        public void AppendRecord(T source)
        {
            var existingRecord = m_cache.TryGetValue(source, null);
            if (existingRecord == null)
            {
                existingRecord = new CountGroup(1);
                m_cache.Add(source, existingRecord);
            }
            else
            {
                ++existingRecord.Original;
                ++existingRecord.Total;
            }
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
            return GetItemsCore().ToList();
        }

        public void Save()
        {
            ReloadCollection(m_subject);
            m_subject.Save();
        }

        public void Dispose()
        {
            m_subject.Dispose();
        }

        /// <summary>
        /// Expands each group back into Original copies of its key and ignores Total.
        /// </summary>
        private IEnumerable<T> GetItemsCore()
        {
            return m_cache.SelectMany(pair => EnumerableExtensions.Repeat(pair.Key, pair.Value.Original));
        }

        private void ReloadCache(IEnumerable<T> subject)
        {
            m_cache.Clear();

            subject.ForEach(this.AppendRecord);
        }

        /// <summary>
        /// Clears the collection and refills it with the expanded items, so a repeated item is
        /// written once for each stored copy.
        /// </summary>
        private void ReloadCollection(ICollection<T> subject)
        {
            subject.Clear();

            GetItemsCore().ForEach(subject.Add);
        }

        /// <summary>
        /// Both counts are unsigned. PreprocessEvent only decrements Total when it is above zero,
        /// so Total never wraps below zero.
        /// </summary>
        private class CountGroup
        {
            private uint m_original;
            private uint m_total;

            public CountGroup(uint original)
            {
                Original = original;
                Total = original;
            }

            public uint Original
            {
                get { return this.m_original; }
                set { this.m_original = value; }
            }

            public uint Total
            {
                get { return this.m_total; }
                set { this.m_total = value; }
            }
        }
    }
}
