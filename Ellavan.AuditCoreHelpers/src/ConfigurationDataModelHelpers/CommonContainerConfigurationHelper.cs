/*
 * Walks the config server tree to find which containers hold which audited systems, and which
 * scope items each pair has. The chain runs GetAllContainers, then
 * GetContainersWithAuditedSystems, then GetScopedItems. Both LoadContainers overloads build on
 * that chain, turning container and audited system pairs into configurations through
 * CommonContainerConfigurationProvider. Every public entry point that takes a config server falls
 * back to ConfigServerFactory.GetInstance() when it is given null.
 */
namespace Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Ellavan.AuditCore;
    using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
    using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
    using Ellavan.Common.Services;

    public class CommonContainerConfigurationHelper
    {
        /// <summary>
        /// Joins the managed objects root and the id with the server's splitter. The id must
        /// already be in the key format the server stores.
        /// </summary>
        private static string GetManagedObjectPath(string managedObjectId)
        {
            return $"{ConfigServerNames.ManagedObjectsPath}{ConfigServerNames.Splitter}{managedObjectId}";
        }

        private static string GetAuditedSystemsPath(string managedObjectId)
        {
            return $"{GetManagedObjectPath(managedObjectId)}{ConfigServerNames.Splitter}{ConfigServerNames.AuditedSystemsRootName}";
        }

        /// <summary>
        /// Lists every child of the managed objects root whose node type matches, ignoring case, as
        /// a container id. ToList forces the query while the root node is still open, before the
        /// using block disposes it. A child key that is not a Guid throws
        /// FormatException.
        /// </summary>
        public static IEnumerable<Guid> GetAllContainers(IConfigServer cfgServer = null)
        {
            // Omitting cfgServer makes this call use the factory instance.
            using (var cfgRootNode = (cfgServer ?? ConfigServerFactory.GetInstance()).RetrieveByPath(ConfigServerNames.ManagedObjectsPath))
            {
                return cfgRootNode.ChildrenDict
                    .Where(x => x.Value.GetNodeType().EqualsOrdinalIgnoreCase(ConfigServerNames.ManagedObjectNodeType))
                    .Select(x => new Guid(x.Key))
                    .ToList();
            }
        }

        /// <summary>
        /// Returns one pair per container and audited system, with the container first and the
        /// audited system second. A null list means no filter on that side. Each listed container
        /// must have an audited systems node under it, because RetrieveByPath is called for it
        /// directly.
        /// </summary>
        private static IEnumerable<KeyValuePair<Guid, Guid>> GetContainersWithAuditedSystems(
            IList<Guid> containersList,
            IList<Guid> auditSystemsList,
            IConfigServer cfgServer)
        {
            var configServer = cfgServer ?? ConfigServerFactory.GetInstance();
            var containers = GetAllContainers(configServer);
            List<KeyValuePair<Guid, Guid>> pairs = new List<KeyValuePair<Guid, Guid>>();
            foreach (var containerGuid in containers)
            {
                if (containersList != null && !containersList.Contains(containerGuid))
                {
                    continue;
                }

                // The "N" format gives 32 hex digits with no hyphens, matching the form in which
                // container keys sit under the managed objects root.
                var managedObjectPath = GetAuditedSystemsPath(containerGuid.ToString("N"));
                using (var managedObjectNode = configServer.RetrieveByPath(managedObjectPath))
                {
                    // An audit-system child whose key is not a Guid throws FormatException in the
                    // filter, even when auditSystemsList is null, because the Select step parses
                    // every matching key. ToList runs before the node is disposed.
                    managedObjectNode.ChildrenDict
                        .Where(x => x.Value.GetNodeType().EqualsOrdinalIgnoreCase(ConfigServerNames.AuditSystemNodeType)
                            && (auditSystemsList == null || auditSystemsList.Contains(new Guid(x.Key))))
                        .Select(x => x.Key)
                        .ToList()
                        .ForEach(x => pairs.Add(new KeyValuePair<Guid, Guid>(containerGuid, new Guid(x))));
                }
            }

            return pairs;
        }

        /// <summary>
        /// Maps each pair to its scope item ids. Pairs that have no scope items are left out, so an
        /// empty result can mean either no pairs or no items for any of them.
        /// </summary>
        public static Dictionary<KeyValuePair<Guid, Guid>, IEnumerable<Guid>> GetScopedItems(
            IList<Guid> containersList = null,
            IList<Guid> auditSystemsList = null,
            IConfigServer cfgServer = null)
        {
            Dictionary<KeyValuePair<Guid, Guid>, IEnumerable<Guid>> result = new Dictionary<KeyValuePair<Guid, Guid>, IEnumerable<Guid>>();
            var configServer = cfgServer ?? ConfigServerFactory.GetInstance();
            var pairs = GetContainersWithAuditedSystems(containersList, auditSystemsList, configServer);
            foreach (var pair in pairs)
            {
                var itemIds = ScopeItemsHelper.FindScopeItems(configServer, pair.Key, pair.Value);
                var list = new List<Guid>();
                if (itemIds.Any())
                {
                    // The list is added to the dictionary while still empty. It is filled through
                    // the same reference on the next line, so the stored entry still ends up with
                    // every id.
                    result.Add(pair, list);
                    itemIds.ToList().ForEach(x => list.Add(x));
                }
            }

            return result;
        }

        /// <summary>
        /// The HashSet collapses repeated container ids. A container holding scope items for this
        /// audited system therefore yields exactly one configuration, however many entries referred
        /// to it.
        /// </summary>
        public static IEnumerable<CommonContainerConfiguration> LoadContainers(Guid auditedSystem)
        {
            List<CommonContainerConfiguration> containers = new List<CommonContainerConfiguration>();
            HashSet<Guid> containersList = new HashSet<Guid>();
            foreach (var item in GetScopedItems(null, new Guid[] { auditedSystem }))
            {
                containersList.Add(item.Key.Key);
            }

            foreach (var item in containersList)
            {
                var provider = new CommonContainerConfigurationProvider(item, auditedSystem);
                containers.Add(provider.GetConfiguration());
            }

            return containers;
        }

        /// <summary>
        /// Makes one configuration per pair that has scope items. A container with two such audited
        /// systems appears twice, once for each system.
        /// </summary>
        public static IEnumerable<CommonContainerConfiguration> LoadContainers()
        {
            List<CommonContainerConfiguration> containers = new List<CommonContainerConfiguration>();
            foreach (var item in GetScopedItems())
            {
                var containerId = item.Key.Key;
                var provider = new CommonContainerConfigurationProvider(containerId, item.Key.Value);
                containers.Add(provider.GetConfiguration());
            }

            return containers;
        }
    }
}
