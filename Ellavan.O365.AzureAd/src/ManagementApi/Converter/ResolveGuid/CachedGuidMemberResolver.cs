/*
 * Puts an LRU cache of 2048 entries in front of the rest of the chain. A hit returns at once. Only
 * successful lookups are stored, so a GUID that cannot be resolved is looked up again every time.
 */
using System;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.Services.Data;

namespace Ellavan.O365.AzureAd.ManagementApi.Converter.ResolveGuid
{
    public class CachedGuidMemberResolver : ChainGuidMemberResolver
    {
        private readonly LruCache<Guid, string> cache = new LruCache<Guid, string>(capacity: 2048);

        public override bool TryResolveGuid(Guid memberGuid, out string memberName)
        {
            var cachedName = cache.Get(key: memberGuid);
            // A null entry is treated as a miss.
            if (cachedName != null)
            {
                memberName = cachedName;
                return true;
            }

            var resolved = base.TryResolveGuid(memberGuid: memberGuid, out memberName);
            if (resolved)
                cache.Add(key: memberGuid, val: memberName);

            return resolved;
        }
    }
}
