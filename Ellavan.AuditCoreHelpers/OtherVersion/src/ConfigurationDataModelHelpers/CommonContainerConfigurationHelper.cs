/*
 * Walks the ConfigServer tree under the managed objects path to find container nodes, the audited
 * system nodes beneath each container, and the scope items of every such pair, then turns the
 * containers that matter into configurations. Container ids flow from GetAllContainers into
 * GetAllScopeIds, which pairs them with audited system ids; GetScopedItems keeps only pairs that
 * have scope items, and LoadContainers reduces those pairs to distinct container ids for one
 * audited system before asking a provider for each configuration. Each public method accepts an
 * optional IConfigServer and uses the factory instance when it is null, passing one server down
 * through every lookup.
 */
namespace Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Ellavan.AuditCore;
    using Ellavan.AuditCore.ConfigServer.Contracts.Helpers;
    using Ellavan.AuditCore.ConfigServer.Contracts.Providers;
    using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
    using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
    using Ellavan.Common.Services;

    /// <summary>
    /// Provides helper methods for retrieving configurations.
    /// </summary>
    public class CommonContainerConfigurationHelper
    {
        /// <summary>
        /// Joins the managed objects root, the splitter and the container id; callers pass the id
        /// in "N" format (32 hex digits, no hyphens).
        /// </summary>
        private static string GetManagedObjectPath(string containerId)
        {
            return ConfigServerNames.ManagedObjectsPath + ConfigServerNames.Splitter + containerId;
        }

        /// <summary>
        /// Yields root + splitter + id + splitter + audited systems root name, the node whose
        /// children are audited systems.
        /// </summary>
        private static string GetAuditedSystemsPath(string containerId)
        {
            return GetManagedObjectPath(containerId) + ConfigServerNames.Splitter + ConfigServerNames.AuditedSystemsRootName;
        }

        /// <summary>
        /// Gets all containers configured in ConfigServer.
        /// </summary>
        /// <param name="cfgServer">The ConfigServer object.</param>
        /// <returns>Enumeration of container Guids.</returns>
        public static IEnumerable<Guid> GetAllContainers(IConfigServer cfgServer = null)
        {
            IConfigServer configServer = cfgServer ?? ConfigServerFactory.GetInstance();
            // The root node is disposed when this block exits, so the query over its ChildrenDict
            // is evaluated into a list before disposal.
            using (var root = configServer.RetrieveByPath(ConfigServerNames.ManagedObjectsPath))
            {
                // The node type match ignores case; each matching key must parse as a Guid,
                // otherwise the Guid constructor throws FormatException.
                return root.ChildrenDict.Where(q => q.Value.GetNodeType().EqualsOrdinalIgnoreCase(ConfigServerNames.ManagedObjectNodeType)).Select(q => new Guid(q.Key)).ToList();
            }
        }

        /// <summary>
        /// Returns (containerId, auditedSystemId) pairs; a null filter list means that level is not
        /// filtered.
        /// </summary>
        private static IEnumerable<KeyValuePair<Guid, Guid>> GetAllScopeIds(
            IList<Guid> containersList, 
            IList<Guid> auditSystemsList,
            IConfigServer cfgServer)
        {
            IConfigServer configServer = cfgServer ?? ConfigServerFactory.GetInstance();
            IEnumerable<Guid> containers = GetAllContainers(configServer);

            List<KeyValuePair<Guid, Guid>> result = new List<KeyValuePair<Guid, Guid>>();
            foreach (var container in containers)
            {
                // With a null containersList every container is scanned; otherwise containers
                // absent from the list are skipped.
                if (containersList != null && !containersList.Contains(container))
                {
                    continue;
                }

                string auditedSystemsPath = GetAuditedSystemsPath(container.ToString("N"));
                using (var auditSystems = configServer.RetrieveByPath(auditedSystemsPath))
                {
                    // Keeps children of the audit system node type whose parsed key is in
                    // auditSystemsList, or all of them when it is null, adding one pair each:
                    // container C with systems S1 and S2 yields (C,S1) and (C,S2).
                    auditSystems.ChildrenDict.Where(q => q.Value.GetNodeType().EqualsOrdinalIgnoreCase(ConfigServerNames.AuditSystemNodeType) && (auditSystemsList == null || auditSystemsList.Contains(new Guid(q.Key)))).Select(q => q.Key).ToList().ForEach(auditSystem => result.Add(new KeyValuePair<Guid, Guid>(container, new Guid(auditSystem))));
                }
            }

            return result;
        }

        /// <summary>
        /// Get matching connections.
        /// </summary>
        /// <param name="containersList">List of containers to scan.</param>
        /// <param name="auditSystemsList">List of audit systems to scan.</param>
        /// <param name="cfgServer">The ConfigServer object.</param>
        /// <returns>Dictionary&lt;&lt;containerId, auditedSystemId&gt;, scopeIds&gt;.</returns>
        public static Dictionary<KeyValuePair<Guid, Guid>, IEnumerable<Guid>> GetScopedItems(
            IList<Guid> containersList = null, 
            IList<Guid> auditSystemsList = null,
            IConfigServer cfgServer = null)
        {
            Dictionary<KeyValuePair<Guid, Guid>, IEnumerable<Guid>> scopeItems = new Dictionary<KeyValuePair<Guid, Guid>, IEnumerable<Guid>>();

            IConfigServer configServer = cfgServer ?? ConfigServerFactory.GetInstance();
            // The same server instance is used for the scope lookups below.
            IEnumerable<KeyValuePair<Guid, Guid>> scopeIds = GetAllScopeIds(containersList, auditSystemsList, configServer);
            foreach (KeyValuePair<Guid, Guid> scopeId in scopeIds)
            {
                var scope = ScopeItemsHelper.FindScopeItems(configServer, scopeId.Key, scopeId.Value);
                // Pairs without scope items are left out, so the result can be empty even when
                // containers and systems exist.
                if (scope.Any())
                {
                    scopeItems.Add(scopeId, scope);
                }
            }

            return scopeItems;
        }

        /// <summary>
        /// Returns one configuration per container having scope items for the given audited system;
        /// empty when none do.
        /// </summary>
        public static IEnumerable<CommonContainerConfiguration> LoadContainers(
            Guid auditedSystem,
            IConfigServer configServer)
        {
            var containers = new List<CommonContainerConfiguration>();
            // The set collapses repeats, so a container reached through several pairs is loaded
            // only once.
            var scope = new HashSet<Guid>();

            // Passes the configServer argument, which is also used for the providers below; a null
            // argument falls back to the factory instance.
            foreach (var item in GetScopedItems(null, new[] { auditedSystem }, configServer))
            {
                // item.Key.Key is the container half of the (container, audited system) pair.
                scope.Add(item.Key.Key);
            }

            foreach (var containerId in scope)
            {
                var provider = new CommonContainerConfigurationProvider(containerId, auditedSystem, configServer);
                containers.Add(provider.GetConfiguration(null));
            }

            return containers;
        }
    }
}
