/*
 * Detects events already seen by checking two sources: events stored in a repository from a given
 * start time, and Ids recorded in memory through Add. Add changes only the in-memory set, so the
 * repository cache is never written here.
 */
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    internal class MaapiEventsCache<T>
        where T : AuditLogEvent
    {
        private readonly RepositoryEventsCache<T> eventsCache;

        private readonly HashSet<System.Guid> localCache;

        public MaapiEventsCache(string directory, System.DateTime startTime)
        {
            this.eventsCache = new RepositoryEventsCache<T>(directory, startTime);
            this.localCache = new HashSet<System.Guid>();
        }

        public void Add(T item)
        {
            this.localCache.Add(item.Id);
        }

        public bool Contains(T item)
        {
            return this.eventsCache.Contains(item) || this.localCache.Contains(item.Id);
        }
    }
}
