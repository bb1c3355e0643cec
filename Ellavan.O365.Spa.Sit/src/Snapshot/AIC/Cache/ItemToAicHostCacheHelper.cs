/*
 * Ranks the cached item-to-host assignments within each host name so that items of AIC-enabled
 * containers come first, then items of disabled containers, then items that are no longer
 * configured. It also answers whether an item or a container currently holds the top rank among
 * enabled entries. UpdateCachePriority loads the whole cache, groups entries by host name and
 * sorts each group into the three buckets. It then renumbers priorities consecutively across the
 * buckets, saves only entries whose number changed, and finally stores the cache. IsActiveItem
 * reruns that renumbering before each query, so every check persists the current ordering, and
 * each public entry point opens its own cache from the factory.
 */
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.Spa.Sit.Snapshot.AIC.Cache
{
    internal class ItemToAicHostCacheHelper
    {
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Each Create call on the returned policy builds a new ItemToAicHostCache with a null
        /// argument, and the caller owns and disposes it.
        /// </summary>
        public static ICreationPolicy<ItemToAicHostCache> GetAicHostCacheFactory()
        {
            Func<ItemToAicHostCache> factory;
            factory = (() => new ItemToAicHostCache(null));
            return new CreationPolicyAdapter<ItemToAicHostCache>(factory);
        }

        internal static void UpdateCachePriority(Dictionary<Guid, ContainerConfiguration> containers)
        {
            using (ItemToAicHostCache cache = GetAicHostCacheFactory().Create())
            {
                UpdateCachePriority(containers, cache);
            }
        }

        /// <summary>
        /// Priorities restart at 1 for every host name, and within a bucket the existing priority
        /// order is kept. Example: host H has A (enabled, priority 3), B (disabled, priority 1) and
        /// C (inactive, priority 2); the result is A=1, B=2, C=3.
        /// </summary>
        internal static void UpdateCachePriority(Dictionary<Guid, ContainerConfiguration> containers, ItemToAicHostCache selector)
        {
            Dictionary<HostItemKey, CachedAicHost> cache;
            IEnumerator<IGrouping<string, KeyValuePair<HostItemKey, CachedAicHost>>> groups;
            cache = selector.LoadCache();
            groups = (from pair in cache
            group pair by pair.Value.HostName).GetEnumerator();
            try
            {
                while (groups.MoveNext())
                {
                    int priority = 0;
                    Dictionary<HostItemKey, CachedAicHost> enabledItems = new Dictionary<HostItemKey, CachedAicHost>();
                    Dictionary<HostItemKey, CachedAicHost> disabledItems = new Dictionary<HostItemKey, CachedAicHost>();
                    Dictionary<HostItemKey, CachedAicHost> inactiveItems = new Dictionary<HostItemKey, CachedAicHost>();
                    HashSet<KeyValuePair<HostItemKey, CachedAicHost>> hostItems = groups.Current.ToHashSet();

                    foreach (KeyValuePair<HostItemKey, CachedAicHost> item in hostItems)
                    {
                        // ContainerId is stored as a string, and new Guid throws a FormatException
                        // if it is not a well-formed GUID.
                        Guid containerId = new Guid(item.Key.ContainerId);
                        if (!containers.ContainsKey(containerId))
                        {
                            inactiveItems.Add(item.Key, item.Value);
                            continue;
                        }
                        ContainerConfiguration container = containers[containerId];
                        // An item whose container exists but is not listed in that container's
                        // ItemConfigurationMap counts as inactive, whatever the container's
                        // AicEnabled flag is.
                        if (!container.ItemConfigurationMap.ContainsKey(item.Key))
                        {
                            inactiveItems.Add(item.Key, item.Value);
                        }
                        else if (!container.AicEnabled)
                        {
                            disabledItems.Add(item.Key, item.Value);
                        }
                        else
                        {
                            enabledItems.Add(item.Key, item.Value);
                        }
                    }

                    // Each call continues from the number the previous call returned, so the
                    // buckets occupy consecutive ranges in enabled, disabled, inactive order.
                    priority = SetCachedItemPriority(priority, enabledItems, selector);
                    priority = SetCachedItemPriority(priority, disabledItems, selector);
                    SetCachedItemPriority(priority, inactiveItems, selector);
                }
            }
            finally
            {
                if (groups != null)
                {
                    groups.Dispose();
                }
            }
            // Per-entry Save calls only change the cache; this single Store after all groups are
            // processed is what persists them.
            selector.Store();
        }

        /// <summary>
        /// Sorts the bucket by current priority and assigns priority+1, priority+2 and so on,
        /// saving only entries whose value changed. Example: with priority 2 and items at 5 and 3,
        /// the item at 3 gets 3 and is skipped, the item at 5 gets 4 and is saved, and the method
        /// returns 4. An empty bucket returns the input unchanged.
        /// </summary>
        private static int SetCachedItemPriority(int priority, Dictionary<HostItemKey, CachedAicHost> items, ItemToAicHostCache selector)
        {
            using (IEnumerator<KeyValuePair<HostItemKey, CachedAicHost>> enumerator = (from i in items
            orderby i.Value.Priority
            select i).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<HostItemKey, CachedAicHost> current = enumerator.Current;
                    priority++;
                    if (current.Value.Priority == priority)
                    {
                        continue;
                    }
                    current.Value.Priority = priority;
                    selector.Save(current.Value, current.Key);
                }
            }
            return priority;
        }

        /// <summary>
        /// Returns true if any non-null entry of the container is an active item. It also returns
        /// true if the container has no such entries at all, and false only when it has entries and
        /// none of them is active. The ContainerId match is an ordinal, case-sensitive string
        /// comparison, and every IsActiveItem call renumbers the cache again.
        /// </summary>
        public static bool IsActiveContainer(string containerId, Dictionary<Guid, ContainerConfiguration> containers)
        {
            bool result = false;
            using (ItemToAicHostCache cache = GetAicHostCacheFactory().Create())
            {
                foreach (KeyValuePair<HostItemKey, CachedAicHost> current in cache.LoadCache())
                {
                    if (current.Value != null && !(current.Key.ContainerId != containerId))
                    {
                        result = true;
                        if (IsActiveItem(current.Key, containers))
                        {
                            return true;
                        }
                    }
                }
            }
            return !result;
        }

        public static bool IsActiveItem(HostItemKey itemKey, Dictionary<Guid, ContainerConfiguration> containers)
        {
            List<KeyValuePair<HostItemKey, CachedAicHost>> list;
            using (ItemToAicHostCache cache = GetAicHostCacheFactory().Create())
            {
                // Renumbering first makes the priority ordering below reflect the current
                // container configuration.
                UpdateCachePriority(containers, cache);
                CachedAicHost value;
                value = cache.Load(itemKey);
                if (value == null)
                {
                    // An item with no cache entry is treated as active.
                    return true;
                }

                // Only entries on the same host whose container is configured and AIC-enabled
                // compete, so an item in a disabled or unknown container never comes first.
                list = (from c in cache.LoadCache()
                        where c.Value.HostName == value.HostName
                        where containers.ContainsKey(new Guid(c.Key.ContainerId)) && containers[new Guid(c.Key.ContainerId)].AicEnabled
                        orderby c.Value.Priority
                        select c).ToList();
                // An empty candidate list gives false; otherwise the item is active only if it
                // holds the lowest priority number.
                return list.Any() && list.First().Key.Equals(itemKey);
            }
        }
    }
}
