/*
 * Decides which configured sources a site collection URL belongs to. Each host item key can have
 * tenant info from AddSource and a set of wildcard patterns from UpdateSourcePatterns, and only
 * keys with both take part in matching. Before matching, <tenant> in a key's patterns is replaced
 * with the tenant's host name and <domain> with its domain, and the URL is compared
 * case-insensitively. Check answers whether any key matches, and Get returns all matching keys.
 * The add and update methods return true only when they changed stored state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Ellavan.O365.Spa.Core.DataClassification.Model;
using Ellavan.O365.Spa.DcLib.Core;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.O365.Spa.Core.DataClassification
{
    public class SpSourceSelector : ISpSourceSelector, ISpSourceHolder, IItemsByScUrlProvider
    {
        /// <summary>
        /// Patterns per key, each stored as the caller's set reference; keys here need not match
        /// those in hostItemKeyToSource.
        /// </summary>
        private readonly Dictionary<HostItemKey, HashSet<string>> checkData;
        private readonly Dictionary<HostItemKey, ItemTenantInfo> hostItemKeyToSource;
        private readonly ITenantInfoFactory tenantInfoFactory;
        private static readonly ILog logger = LogManager.GetCurrentClassLogger();
        private static readonly string TenantPlaceholderInPattern = "<tenant>";
        private static readonly string DomainPlaceholderInPattern = "<domain>";

        public SpSourceSelector(ITenantInfoFactory tenantInfoFactory)
        {
            this.tenantInfoFactory = tenantInfoFactory;
            this.hostItemKeyToSource = new Dictionary<HostItemKey, ItemTenantInfo>();
            this.checkData = new Dictionary<HostItemKey, HashSet<string>>();
        }


        public bool AddSource(string tenant, HostItemKey itemKey)
        {
            if (string.IsNullOrEmpty(tenant) || itemKey is null)
                return false;

            // A null result from the factory means nothing is stored and false is returned.
            var tenantInfo = tenantInfoFactory.Create(tenant, itemKey);

            if (tenantInfo is null)
                return false;

            if (hostItemKeyToSource.ContainsKey(itemKey))
            {
                // Returns false when the new tenant info equals the stored one, so true means the
                // map actually changed.
                if (hostItemKeyToSource[itemKey].Equals(tenantInfo))
                {
                    return false;
                }

                hostItemKeyToSource[itemKey] = tenantInfo;
                return true;
            }

            hostItemKeyToSource.Add(itemKey, tenantInfo);
            return true;
        }

        public bool RemoveSource(HostItemKey itemKey)
        {
            if(itemKey is null)
            return false;
            else return hostItemKeyToSource.Remove(itemKey);
        }

        public IReadOnlyCollection<HostItemKey> RemoveObsoleteItems(IReadOnlyList<HostItemKey> currentItemKeys)
        {
            // Keys are collected first and removed in a second pass, so the dictionary is not
            // modified while its Keys are being enumerated.
            var obsolete = new List<HostItemKey>();
            var key = default(HostItemKey);
            foreach (HostItemKey k in hostItemKeyToSource.Keys)
            {
                key = k;
                if (currentItemKeys.Contains(key))
                {
                    continue;
                }

                obsolete.Add(key);
            }

            foreach (var o in obsolete)
            {
                hostItemKeyToSource.Remove(o);
            }

            // Returns the removed keys; checkData entries for those keys are not removed here.
            return obsolete;
        }


        public bool UpdateSourcePatterns(HashSet<string> patterns, HostItemKey itemKey)
        {
            if (checkData.ContainsKey(itemKey))
            {
                // SequenceEqual compares the two sets element by element in their enumeration
                // order. When it reports them equal, nothing is replaced and false is returned.
                if (checkData[itemKey].SequenceEqual(patterns))
                    return false;

                checkData[itemKey] = patterns;
                return true;
            }

            checkData.Add(itemKey, patterns);
            return true;
        }

        public bool Check(string siteCollectionUrl)
        {
            var checkContainer = default(KeyValuePair<HostItemKey, ItemTenantInfo>);
            foreach (KeyValuePair<HostItemKey, ItemTenantInfo> c in hostItemKeyToSource)
            {
                checkContainer = c;
                if (!checkData.ContainsKey(checkContainer.Key))
                {
                    continue;
                }

                // Returns on the first matching key; keys without patterns were already skipped
                // above.
                if (Check(siteCollectionUrl, GetPatterns(checkContainer.Key, checkContainer.Value)))
                    return true;
            }
            logger.Info("Url " + siteCollectionUrl + " did not pass sit filters and will be excluded  from countnig.");
            return false;
        }

        private bool Check(string x, IEnumerable<string> y)
        {
            if (y.Any(s => s.IsMatchWildcard(x, StringComparison.InvariantCultureIgnoreCase)))
                return true;
            return false;
        }

        private string ReplaceTenantInSiteCollectionUrl(string x, string y)
        {
            return x.Replace(TenantPlaceholderInPattern, y);
        }

        private string ReplaceDomainInSiteCollectionUrl(string x, string y)
        {
            return x.Replace(DomainPlaceholderInPattern,y);
        }

        /// <summary>
        /// Evaluated lazily. Tenant substitution runs before domain substitution, and checkData[x]
        /// requires the key to exist, which both callers ensure with ContainsKey first.
        /// </summary>
        private IEnumerable<string> GetPatterns(HostItemKey x, ItemTenantInfo y) =>
                    checkData[x].Select(k => ReplaceTenantInSiteCollectionUrl(k, y.HostName)).Select(k => ReplaceDomainInSiteCollectionUrl(k, y.Domain));

        public IEnumerable<HostItemKey> Get(string scUrl)
        {
            var checkContainer = default(KeyValuePair<HostItemKey, ItemTenantInfo>);
            var items = new HashSet<HostItemKey>();
            foreach (KeyValuePair<HostItemKey, ItemTenantInfo> c in hostItemKeyToSource)
            {
                checkContainer = c;
                if (!checkData.ContainsKey(checkContainer.Key))
                {
                    continue;
                }

                // Unlike Check(string), this keeps scanning so that every matching key is
                // collected. The result is empty when nothing matches, and nothing is logged.
                if (Check(scUrl, GetPatterns(checkContainer.Key, checkContainer.Value)))
                    items.Add(checkContainer.Key);
            }
            return items;
        }
    }
}
