/*
 * Keeps the last maintenance time for each (key, dbKey) pair in a process-local dictionary and
 * runs the action when there is no entry or the period has passed. After each call it discards
 * entries older than storageMinAge, so memory stays bounded by recent activity. No lock is taken
 * here, so concurrent callers need an outer lock such as the thread-safe decorator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Common.Logging;

namespace Ellavan.Spa.Common.Sit.Database.DatabaseMaintainer
{
    class InMemoryDatabaseMaintainer : IDatabaseMaintainer
    {
        /// <summary>
        /// Used by the single-argument constructor, through GetStorageMinAge, as the pruning age of
        /// 30 days.
        /// </summary>
        private static readonly TimeSpan storageMaxAge = TimeSpan.FromDays(30);

        private readonly ILog logger;

        private readonly TimeSpan storageMinAge;

        private readonly Dictionary<KeyValuePair, DateTime> storage;

        /// <summary>
        /// Lost from the file; written from GetStorageMinAge, which nothing else reads, and its
        /// caller (126's container proxy): entries are kept for the storage's maximum age.
        /// </summary>
        public InMemoryDatabaseMaintainer(ILog logger)
            : this(logger, GetStorageMinAge())
        {
        }

        /// <summary>
        /// A storageMinAge shorter than the connection periods in use prunes entries before their
        /// period ends, so the next call runs the action again.
        /// </summary>
        public InMemoryDatabaseMaintainer(ILog logger, TimeSpan storageMinAge)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.storageMinAge = storageMinAge;
            this.storage = new Dictionary<KeyValuePair, DateTime>();
        }

        public bool ExecuteIfTimeExceed(string key, DbKey dbKey, TimeSpan connectionPeriod, Action action)
        {
            var now = DateTime.UtcNow;
            var kv = new KeyValuePair(key, dbKey);
            // Elapsed time must be strictly greater than the period. With a last run at 10:00 and
            // a period of 1h, a call at 11:00 skips the action and a call at 11:01 runs it.
            var maintain = !storage.TryGetValue(kv, out var lastConnectionTime) || now - lastConnectionTime > connectionPeriod;
            if (maintain)
            {
                logger.Info($"{kv} Maintenance started");
                action();
                logger.Info($"{kv} Maintenance finished");
                // Stores the time taken before the action, so the action's own duration counts
                // toward the next period. If the action throws, neither the store nor the pruning
                // happens.
                storage[kv] = now;
            }

            RemoveOldEntries(now);
            return maintain;
        }

        private void RemoveOldEntries(DateTime now)
        {
            // The keys are copied with ToList first, because removing from a Dictionary while
            // enumerating it throws. An entry just stamped has an elapsed time of zero and is
            // never pruned in the same call.
            foreach (var key in storage.Where(x => now - x.Value > storageMinAge).Select(x => x.Key).ToList())
            {
                storage.Remove(key);
            }
        }

        private static TimeSpan GetStorageMinAge()
        {
            return storageMaxAge;
        }

        /// <summary>
        /// Dictionary key combining the string key and dbKey, with value equality so that separate
        /// instances for the same pair find the same entry.
        /// </summary>
        private sealed class KeyValuePair
        {
            private readonly string key;
            private readonly DbKey dbKey;

            public KeyValuePair(string key, DbKey dbKey)
            {
                this.key = key;
                this.dbKey = dbKey;
            }

            public string GetKey()
            {
                return key;
            }

            public DbKey GetDbKey()
            {
                return dbKey;
            }

            /// <summary>
            /// Used only in the log lines, in the form "KeyValuePair { key: k; dbKey: d; ".
            /// </summary>
            public override string ToString()
            {
                return new StringBuilder("KeyValuePair { key")
                    .Append(": ")
                    .Append(GetKey())
                    .Append("; ")
                    .Append("dbKey")
                    .Append(": ")
                    .Append(GetDbKey())
                    .Append("; ")
                    .ToString();
            }

            public override bool Equals(object obj)
            {
                if (!(obj is KeyValuePair pair))
                {
                    return false;
                }

                // dbKey is compared with its default equality comparer and key with string ==,
                // which is ordinal and accepts null on both sides.
                return EqualityComparer<DbKey>.Default.Equals(GetDbKey(), pair.GetDbKey())
                       && GetKey() == pair.GetKey();
            }

            public override int GetHashCode()
            {
                // Mixes the two component hashes with a fixed seed and multiplier, so pairs that
                // are Equal get equal hashes. A null key hashes to 0 through the default comparer.
                var hashCode = -1147759226;
                hashCode = (hashCode + EqualityComparer<DbKey>.Default.GetHashCode(GetDbKey())) * -1521134295;
                hashCode = hashCode + EqualityComparer<string>.Default.GetHashCode(GetKey());
                return hashCode;
            }
        }
    }
}
