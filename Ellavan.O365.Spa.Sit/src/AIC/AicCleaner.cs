/*
 * Removes AIC data left behind by containers that are no longer configured or that have AIC turned
 * off. CleanAicFilesAndFolders reads the configured container GUIDs and deletes GUID-named
 * subfolders of the AIC local and cache folders that match none of them. CleanupAicDatabase loads
 * the item-to-host cache, picks the entries to drop, deletes their hosts from the database and
 * then removes them from the cache. An entry is kept whenever another cache entry with the same
 * host name belongs to a container with AIC enabled. Both entry points log failures and do not
 * rethrow them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.Spa.Sit.Config;
using Ellavan.O365.Spa.Sit.Snapshot.AIC;
using Ellavan.O365.Spa.Sit.Snapshot.AIC.Cache;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.HierarchyNodeBehaviour;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Config.Extractor;

namespace Ellavan.O365.Spa.Sit.AIC
{
    /// <summary>
    /// Holds no state except the logger; every member is static, so the two entry points can be
    /// called independently and in any order.
    /// </summary>
    public class AicCleaner
    {
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Any exception from the folder scan or deletion is logged as a warning and swallowed. A
        /// failure partway leaves the folders already deleted in place of their removal being
        /// undone.
        /// </summary>
        public static void CleanAicFilesAndFolders()
        {
            Log.InfoFormat("CleanAicFilesAndFolders() method is started...");

            try
            {
                RemoveUnusedAicFilesAndFolders();
            }
            catch (Exception e)
            {
                Log.Warn(e);
            }

            Log.InfoFormat("CleanAicFilesAndFolders() method is ended.");
        }

        /// <summary>
        /// Exceptions from configuration reads, cache loading or host deletion are logged here and
        /// go no further, so a failed run can leave the database and the cache only partly cleaned.
        /// </summary>
        public static void CleanupAicDatabase()
        {
            Log.InfoFormat("CleanupAicDatabase() method is started...");

            try
            {
                RemoveAicDataFromDatabase();
            }
            catch (Exception e)
            {
                Log.Warn(e);
            }

            Log.InfoFormat("CleanupAicDatabase() method is ended.");
        }

        private static void RemoveUnusedAicFilesAndFolders()
        {
            // The configuration nodes stay open while the folders are deleted, because
            // RemoveUnusedAicFolders runs inside these using blocks.
            using (var rootNode = new RootNode(ConfigServerFactory.GetInstance()))
            using (var configurationRootNode = rootNode.GetConfigurationNode())
            {
                var containers = AicCleanerConfigurationHelper.GetContainers(new ConfigurationRootNode2(configurationRootNode, false));

                RemoveUnusedAicFolders(containers);
            }
        }

        private static void RemoveAicDataFromDatabase()
        {
            // The mutex policy is handed to the host configuration manager and is disposed only
            // after the cache and database work below has finished.
            using (var mutexLockPolicy = new MutexLockPolicy(ServiceConfiguration.HostConfigMutexName))
            {
                var hostConfigurationManager = AicCleanerConfigurationHelper.GetHostConfigurationManager(mutexLockPolicy);

                // One extractor, built from the default patterns, serves both the
                // reporting-settings read and the container-configuration read.
                var configurationExtractor = new ConfigurationExtractor(
                    CommonConfigurationDefaults.Pattern,
                    ContainerConfigurationDefaults.Pattern,
                    ItemConfigurationDefaults.Pattern,
                    new ConfigurationExtractorParameters(),
                    null,
                    -1
                );
                // GetReportingSettings opens its own root node, separate from the one the folder
                // cleanup uses.
                var reportingSettings = GetReportingSettings(configurationExtractor);

                var containerConfiguration = AicCleanerConfigurationHelper.GetContainerConfiguration(configurationExtractor);

                // Produces container key string → set of HostItemKey. GetItemsToRemove treats any
                // cached key found in none of these sets as belonging to a deleted container.
                var containerToItemMap = AicCleanerConfigurationHelper.GetContainerToItemMap(
                    containerConfiguration,
                    hostConfigurationManager
                );

                // Runs before the cache factory creates the cache, so the priority update comes
                // first.
                ItemToAicHostCacheHelper.UpdateCachePriority(
                    containerConfiguration
                );

                using (ItemToAicHostCache aicHostCache = ItemToAicHostCacheHelper.GetAicHostCacheFactory().Create())
                {
                    Log.Info("Removing AIC data from database...");

                    // Candidates are fully computed from the loaded cache before any database or
                    // cache deletion begins.
                    RemoveAicDataFromDb(GetItemsToRemove(aicHostCache, containerToItemMap, containerConfiguration), reportingSettings, aicHostCache);

                    Log.Info("All unused AIC data has been removed from database.");
                }
            }
        }

        /// <summary>
        /// Reduces the candidates to distinct host names, so a shared host is deleted once.
        /// Example: {A→h1, B→h1, C→h2} gives {h1, h2}. With no candidates it returns without
        /// touching the database or the cache. Cache entries are removed only after DeleteAicHost
        /// returns; if that call throws, the cache is left unchanged.
        /// </summary>
        internal static void RemoveAicDataFromDb(Dictionary<HostItemKey, CachedAicHost> cachedAicHostsToDelete,
            ReportingSettings reportingSettings, ItemToAicHostCache itemToAicHostCache)
        {
            var cachedAicHosts = cachedAicHostsToDelete.Select(x => x.Value.HostName).Distinct().ToHashSet();

            if (!cachedAicHosts.Any())
            {
                return;
            }

            AicDatabaseCleaner.DeleteAicHost(reportingSettings, ContainerConfigurationDefaults.Pattern.DatabaseSettings,
                cachedAicHosts);

            RemoveAicCache(cachedAicHostsToDelete, itemToAicHostCache);
        }

        /// <summary>
        /// Splits the cache into two disjoint groups: keys that appear in no container's item set,
        /// and keys that appear in at least one. Each group is filtered by its own rule, and the
        /// results are merged. Example: keys K1, which is in the map and whose container has AIC
        /// off, and K2, which is absent from the map, can both end up removed if no AIC-enabled
        /// container shares their host.
        /// </summary>
        internal static Dictionary<HostItemKey, CachedAicHost> GetItemsToRemove(ItemToAicHostCache itemToAicHostCache,
            Dictionary<string, HashSet<HostItemKey>> containerToItemMap,
            Dictionary<Guid, ContainerConfiguration> containers
        )
        {
            var existingCache = itemToAicHostCache.LoadCache();

            Dictionary<HostItemKey, CachedAicHost> itemWithDeletedContainer = new Dictionary<HostItemKey, CachedAicHost>();

            Dictionary<HostItemKey, CachedAicHost> itemsPresentInConfigFile = new Dictionary<HostItemKey, CachedAicHost>();

            foreach (var keyValuePair in existingCache)
            {
                // Scans every container's set for each cache entry, so the cost grows with cache
                // size times container count.
                if (!containerToItemMap.Any(x => x.Value.Contains(keyValuePair.Key)))
                {
                    itemWithDeletedContainer.Add(keyValuePair.Key, keyValuePair.Value);
                }
                else
                {
                    itemsPresentInConfigFile.Add(keyValuePair.Key, keyValuePair.Value);
                }
            }

            var removedItems = GetRemovedItems(itemWithDeletedContainer, existingCache, containers);

            var itemsWithDisabledIntegration = GetItemsWithDisabledAic(itemsPresentInConfigFile, existingCache, containers);

            Dictionary<HostItemKey, CachedAicHost> itemsToRemove = new Dictionary<HostItemKey, CachedAicHost>(removedItems);

            // The two groups cannot share keys, and the ContainsKey filter additionally keeps any
            // duplicate key out of the result.
            itemsToRemove.AddRange(itemsWithDisabledIntegration.Where(x => !itemsToRemove.ContainsKey(x.Key)));

            Log.Info($"Found total {itemsToRemove.Count} unused hosts.");

            return itemsToRemove;
        }

        /// <summary>
        /// Groups the items by container so that each container's configuration is checked once per
        /// group.
        /// </summary>
        internal static Dictionary<HostItemKey, CachedAicHost> GetItemsWithDisabledAic(Dictionary<HostItemKey, CachedAicHost> cachedItems,
            Dictionary<HostItemKey, CachedAicHost> existingCache, Dictionary<Guid, ContainerConfiguration> containers)
        {
            Dictionary<HostItemKey, CachedAicHost> itemsWithDisabledAicIntegration = new Dictionary<HostItemKey, CachedAicHost>();

            if (!cachedItems.Any())
            {
                return itemsWithDisabledAicIntegration;
            }

            Log.Info("Searching for containers with disabled integration and their hosts");

            foreach (var containerGroup in cachedItems.GroupBy(x => x.Key.ContainerId))
            {
                var itemsForContainer = containerGroup.ToDictionary(y => y.Key, y => y.Value);

                // The group key is parsed as a GUID outside any try block here. A ContainerId that
                // is not a GUID throws up to CleanupAicDatabase and stops the whole database
                // cleanup.
                var itemsHostsSet = GetContainerItemsWithDisabledAicIntegration(new Guid(containerGroup.Key), itemsForContainer, existingCache, containers);

                itemsWithDisabledAicIntegration.AddRange(itemsHostsSet);
            }

            Log.Info($"Found total {itemsWithDisabledAicIntegration.Count} unused hosts");

            return itemsWithDisabledAicIntegration;
        }

        /// <summary>
        /// Returns nothing for a container missing from the configuration (logged as an error) or
        /// one with AIC enabled. Otherwise it returns each item whose host is not used by another
        /// AIC-enabled container. On an exception it returns whatever it had collected up to that
        /// point.
        /// </summary>
        internal static Dictionary<HostItemKey, CachedAicHost> GetContainerItemsWithDisabledAicIntegration(
            Guid containerId,
            Dictionary<HostItemKey, CachedAicHost> itemsForContainer,
            Dictionary<HostItemKey, CachedAicHost> existingCache,
            Dictionary<Guid, ContainerConfiguration> containers)
        {
            var itemHostSet = new Dictionary<HostItemKey, CachedAicHost>();

            try
            {
                if (!containers.TryGetValue(containerId, out ContainerConfiguration containerConfiguration))
                {
                    Log.Error($"Configuration for container {containerId} is not found.");

                    return itemHostSet;
                }

                if (containerConfiguration.AicEnabled)
                {
                    return itemHostSet;
                }

                foreach (var cachedItem in itemsForContainer)
                {
                    // other containers also use the host, and those containers have AIC integration enabled. So, we cant delete any file in this case.
                    if (!CheckOtherContainerWithAicEnabled(cachedItem.Value.HostName, cachedItem.Key, existingCache, containers))
                    {
                        Log.Info($"Found host {cachedItem.Value.HostName} for deletion in a container {cachedItem.Key}");
                        itemHostSet.Add(cachedItem.Key, cachedItem.Value);
                    }
                    else
                    {
                        Log.Info($"Skipping host {cachedItem.Value.HostName} for deletion in a container " +
                                $"{cachedItem.Key} as other container who use same host has Aic integration enabled.");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error while applying config file for AIC & WDC. Container = {containerId} ", ex);

                return itemHostSet;
            }

            return itemHostSet;
        }

        /// <summary>
        /// Used for items whose container is gone. Their own container's AicEnabled flag is not
        /// consulted; only the shared-host check decides whether they are kept.
        /// </summary>
        internal static Dictionary<HostItemKey,CachedAicHost> GetRemovedItems(Dictionary<HostItemKey, CachedAicHost> removedItems, Dictionary<HostItemKey, CachedAicHost> existingCache, Dictionary<Guid, ContainerConfiguration> containers)
        {

            // Declared outside the loop but only holds the current pair of each iteration.
            KeyValuePair<HostItemKey, CachedAicHost> cachedItem;

            Dictionary<HostItemKey, CachedAicHost> itemsWithNoAicIntegration = new Dictionary<HostItemKey, CachedAicHost>();

            if (!removedItems.Any())
            {
                return itemsWithNoAicIntegration;
            }

            foreach (var kvp in removedItems)
            {
                cachedItem = kvp;

                if (CheckOtherContainerWithAicEnabled(cachedItem.Value.HostName, cachedItem.Key, existingCache, containers))
                {
                    Log.Info($"Skipping host {cachedItem.Value.HostName} for deletion in a container " +
                            $"{cachedItem.Key} as other container who use same host has Aic integration enabled.");

                    continue;

                }

                itemsWithNoAicIntegration.Add(cachedItem.Key, cachedItem.Value);
            }

            return itemsWithNoAicIntegration;
        }


        /// <summary>
        /// Keys that Load reports as absent are skipped. Store is called once, after all deletions,
        /// to persist the cache; an empty input returns before Store is reached.
        /// </summary>
        private static void RemoveAicCache(Dictionary<HostItemKey, CachedAicHost> cachedItemsToClean, ItemToAicHostCache itemToAicHostCache) {
            if (!cachedItemsToClean.Any())
            {
                return;
            }

            foreach (var cachedItem in cachedItemsToClean)
            {
                if (itemToAicHostCache.Load(cachedItem.Key) == null)
                {
                    continue;
                }

                itemToAicHostCache.Delete(cachedItem.Key);

                Log.Info("Cached AIC for host " + cachedItem.Value.HostName + " has been removed.");
            }
            itemToAicHostCache.Store();
        }

        /// <summary>
        /// Returns true when some other entry (a different key) has the same host name and its
        /// container exists in the configuration with AIC enabled. The item's own entry is in
        /// remainingItems, so the Equals check stops it from protecting itself. Example: host h1
        /// cached for container A (AIC off) and container B (AIC on) gives true for A's key, so A's
        /// entry is kept.
        /// </summary>
        private static bool CheckOtherContainerWithAicEnabled(string hostName, HostItemKey itemKey,
            Dictionary<HostItemKey, CachedAicHost> remainingItems, Dictionary<Guid, ContainerConfiguration> containers)
        {
            foreach (var item in remainingItems)
            {

                    // Every entry's ContainerId is parsed before the host-name comparison, so a
                    // non-GUID id throws even for entries with unrelated hosts.
                    Guid containerId = new Guid(item.Key.ContainerId);

                    if (item.Value.HostName != hostName)
                    {
                        continue;
                    }

                    if (!item.Key.Equals(itemKey) &&
                        containers.ContainsKey(containerId) &&
                        containers[containerId].AicEnabled)
                    {
                        return true;
                    }
                }

            return false;
        }

        private static ReportingSettings GetReportingSettings(ConfigurationExtractor configurationExtractor)
        {
            using (var rootNode = new RootNode(ConfigServerFactory.GetInstance()))
            using (var configurationRootNode = rootNode.GetConfigurationNode())
            {
                var configurationRootNode2 = new ConfigurationRootNode2(configurationRootNode, false);

                // The settings are returned before the using blocks dispose the nodes.
                return configurationExtractor.GetAicReportingSettings(configurationRootNode2);
            }
        }

        /// <summary>
        /// Directory.GetDirectories throws if either root folder is missing. That happens before
        /// any deletion and is caught by CleanAicFilesAndFolders. Cache folders are processed
        /// before local folders.
        /// </summary>
        private static void RemoveUnusedAicFolders(HashSet<Guid> containers)
        {
            var localFolder = Ellavan.Spa.Common.Core.ProductConfigurationHelper.GetAicLocalFolderPath(
                ProductInfo.Get());

            var aicCacheFolder = Ellavan.Spa.Common.Core.ProductConfigurationHelper.GetAicCacheFolderName(ProductInfo.Get());

            Log.Info("Start local folder cleanup: " + localFolder);
            Log.Info("Start local folder cleanup: " + aicCacheFolder);

            var aicLocalFolders = Directory.GetDirectories(localFolder);

            var aicCacheFolders = Directory.GetDirectories(aicCacheFolder);

            RemoveFoldersUnusedByContainers(containers, aicCacheFolders, "Deleting unused container AIC cache folder: {0} located by path {1}");

            RemoveFoldersUnusedByContainers(containers, aicLocalFolders, "Deleting unused container local folder: {0} located by path {1}");
        }

        private static void RemoveFoldersUnusedByContainers(HashSet<Guid> containers, string[] directoryPaths, string logString)
        {
            foreach (var directoryPath in directoryPaths)
            {
                // Only subfolders whose name parses as a GUID are considered; any other folder is
                // left untouched whatever its contents.
                bool isGuid = Guid.TryParse(new DirectoryInfo(directoryPath).Name, out Guid containerGuid);

                if (!isGuid)
                {
                    continue;
                }

                // Short-circuit order means deletion is attempted only for GUIDs not in the
                // configured set, and the log line is written only when the deletion succeeded.
                if (!containers.Contains(containerGuid) && DeleteDirectory(directoryPath))
                {
                    Log.Info(string.Format(logString, containerGuid, directoryPath));
                }
            }
        }

        /// <summary>
        /// Returns true only if the path existed and the recursive delete returned without an
        /// exception. A missing path gives false. Errors are logged instead of thrown, so one
        /// failing folder does not stop the rest of the loop.
        /// </summary>
        private static bool DeleteDirectory(string path)
        {
            try
            {
                if (path != null && Directory.Exists(path))
                {
                    FileUtils.DeleteDirectory(path, true);
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            return false;
        }
    }
}
