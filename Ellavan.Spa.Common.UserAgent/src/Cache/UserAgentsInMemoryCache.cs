// Written from its caller (170 ServiceHost.GetUserAgentProcessor: new UserAgentsInMemoryCacheFactory(
// TimeSpan.FromDays(3.0)), "parsed user agents are cached in memory for three days") and from
// UserAgentPatternParser, which reads and writes the cache: missing from the tree.
using System;
using System.Collections.Concurrent;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Spa.Common.UserAgent.Interfaces;

namespace Ellavan.Spa.Common.UserAgent.Cache
{
    /// <summary>Creates an empty in-memory cache whose entries live for the given time.</summary>
    public class UserAgentsInMemoryCacheFactory : ICreationPolicy<IUserAgentsCache>
    {
        private readonly TimeSpan _expiration;

        public UserAgentsInMemoryCacheFactory(TimeSpan expiration)
        {
            _expiration = expiration;
        }

        public IUserAgentsCache Create()
        {
            return new UserAgentsInMemoryCache(_expiration);
        }
    }

    /// <summary>An entry is gone once it is older than the expiration; writing it again renews it.</summary>
    internal sealed class UserAgentsInMemoryCache : IUserAgentsCache
    {
        private readonly ConcurrentDictionary<string, Tuple<UserAgentApplication, DateTime>> _entries =
            new ConcurrentDictionary<string, Tuple<UserAgentApplication, DateTime>>(StringComparer.Ordinal);
        private readonly TimeSpan _expiration;

        public UserAgentsInMemoryCache(TimeSpan expiration)
        {
            _expiration = expiration;
        }

        public bool TryGetValue(string userAgent, out UserAgentApplication application)
        {
            application = null;
            if (userAgent == null || !_entries.TryGetValue(userAgent, out var entry))
            {
                return false;
            }
            if (DateTime.UtcNow - entry.Item2 > _expiration)
            {
                _entries.TryRemove(userAgent, out _);
                return false;
            }
            application = entry.Item1;
            return true;
        }

        public void AddOrUpdate(string userAgent, UserAgentApplication application)
        {
            if (userAgent == null)
            {
                return;
            }
            var entry = Tuple.Create(application, DateTime.UtcNow);
            _entries.AddOrUpdate(userAgent, entry, (key, old) => entry);
        }
    }
}
