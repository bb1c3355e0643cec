/*
 * Keeps a process-wide cache of a tenant id and a connection app id, guarded by a single lock.
 * Each entry is keyed by the tenant part of a user name plus the source's unique URI, both
 * upper-cased. Put stores or replaces an entry and TryGet reads it back, so all users of one
 * domain and source share one entry.
 */
using System.Collections.Generic;
using Ellavan.Common.AzureApi.GraphApi;

namespace Ellavan.Common.AzureApiHelper
{
    public class TenantInfoMemoryCache
    {
        
        private static readonly object Locker = new object();
        private static readonly Dictionary<string, TenantInfo> TenantInfoCache = new Dictionary<string, TenantInfo>();

        public static bool TryGetInfoFromCache(string userName, IAzureApplicationCreationSource source, out string tenantId, 
            out string connectionAppId)
        {
            var key = GetCacheKey(userName, source);
            lock (Locker)
            {
                if (TenantInfoCache.ContainsKey(key))
                {
                    var tenantInfo = TenantInfoCache[key];
                    tenantId = tenantInfo.TenantId;
                    connectionAppId = tenantInfo.ConnectionAppId;
                    return true;
                }
            }

            // On a miss, both out values are set to null.
            tenantId = null;
            connectionAppId = null;

            return false;
        }

        public static void PutInfoToCache(string userName, IAzureApplicationCreationSource source, string tenantId, string cAppId)
        {
            // If the user name, tenant id or app id is null or empty, nothing is stored, so an
            // incomplete entry is never cached.
            if(string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(tenantId) || string.IsNullOrEmpty(cAppId))
                return;

            var key = GetCacheKey(userName, source);
            var tenantInfo = new TenantInfo(cAppId, tenantId);
            lock (Locker)
            {
                // An existing entry is replaced, so the last writer wins.
                if (TenantInfoCache.ContainsKey(key))
                {
                    TenantInfoCache[key] = tenantInfo;
                    return;
                }

               
                TenantInfoCache.Add(key, tenantInfo);
            }
        }

        private static string GetCacheKey(string userName, IAzureApplicationCreationSource source)
        {
            return TenantUtils.ExctractTenantFromUserName(userName).ToUpper() + "#" + source.GetUniqueUri().ToUpper();
        }
    }
}
