/*
 * Static helpers for finding scope items in the config server tree. A lazily built table maps each
 * predefined audited system id to the node types that count as its scope items. FindScopeItems
 * uses that table to filter the children of one container's scope items root for a single audited
 * system. IsExistScopeItem and ScopeItemExists take no config server argument; they use the
 * factory instance. They walk every managed-object container and each of its audited systems to
 * find a scope item by name. On success they report the owning container's name, and
 * ScopeItemExists also reports the audited system id. Both can optionally require the container
 * and the audited system to be enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.Common.Services;
using Ellavan.AuditCore;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class ScopeItemsHelper
    {

        /// <summary>
        /// Null until the first TryGetScopeItemsTypes call builds it.
        /// </summary>
        private static Dictionary<Guid, List<string>> auditedSysTypeDictionary;
        
        public static bool TryGetScopeItemsTypes(Guid auditedSystemId, out IEnumerable<string> scopeItemsTypes)
        {
            // Two threads may both see null and each build a table. Both tables have identical
            // contents, and each is filled completely before Volatile.Write publishes it, so
            // readers never get a partly filled dictionary.
            if (auditedSysTypeDictionary == null)
            {
                var table = new Dictionary<Guid, List<string>>();
                // Add throws on a duplicate key, so each predefined system must appear only once.
                table.Add(new Guid(PredefinedAuditedSystems.Jiras), new List<string> { ConfigServerNames.ProjectNodeType });
                table.Add(new Guid(PredefinedAuditedSystems.Confluence), new List<string> { ConfigServerNames.ProjectNodeType });
                table.Add(new Guid(PredefinedAuditedSystems.Okta), new List<string> { ConfigServerNames.DomainNodeType });
                table.Add(new Guid(PredefinedAuditedSystems.SQLServer), new List<string> { ConfigServerNames.DomainNodeType });
                table.Add(new Guid(PredefinedAuditedSystems.Slack), new List<string> { ConfigServerNames.DomainNodeType });
                table.Add(new Guid(PredefinedAuditedSystems.Cisco), new List<string> { ConfigServerNames.ProjectNodeType });
                // IIS is the one system that accepts six node types as scope items.
                table.Add(new Guid(PredefinedAuditedSystems.IIS), new List<string> { ConfigServerNames.ContainerNodeType, ConfigServerNames.ProjectNodeType, ConfigServerNames.ServerNodeType, ConfigServerNames.SiteNodeType, ConfigServerNames.WebAppNodeType, ConfigServerNames.WebSiteNodeType });
                table.Add(new Guid(PredefinedAuditedSystems.EPO), new List<string> { ConfigServerNames.ProjectNodeType });
                // These six systems all use the generic scope item node type.
                foreach (var system in new[] { PredefinedAuditedSystems.ActiveDirectory, PredefinedAuditedSystems.GroupPolicy, PredefinedAuditedSystems.Exchange, PredefinedAuditedSystems.AzureAd, PredefinedAuditedSystems.ExchangeOnline, PredefinedAuditedSystems.Teams })
                    table.Add(new Guid(system), new List<string> { ConfigServerNames.ScopeItemNodeType });
                Volatile.Write(ref auditedSysTypeDictionary, table);
            }

            // The list handed out is the cached one itself, so each caller for the same system
            // shares it.
            if (auditedSysTypeDictionary.TryGetValue(auditedSystemId, out var sctrListForAuditedSys))
            {
                scopeItemsTypes = sctrListForAuditedSys;
                return true;
            }
            scopeItemsTypes = null;
            return false;
        }

        /// <summary>
        /// Returns an empty list, never null, for an unmapped audited system, an empty type list or
        /// a missing scope items root.
        /// </summary>
        public static IEnumerable<Guid> FindScopeItems(IConfigServer configServer, Guid containerGuid, Guid auditedSystemId)
        {
            List<Guid> scopeItemGuidList = new List<Guid>();
            if (!TryGetScopeItemsTypes(auditedSystemId, out var scopeItemsTypes))
                return scopeItemGuidList;
            if (!scopeItemsTypes.Any())
                return scopeItemGuidList;

            //rootnode: name scopeItems
            IACNode rootNode = 
                EllavanAuditorNodesProvider.GetScopeItemsRootNode(configServer, containerGuid, auditedSystemId);

            if (rootNode == null)
                return scopeItemGuidList;

            foreach (var scopeItemNode in rootNode.ChildrenDict)
            {
                // Node types are compared case-insensitively. For example, Okta accepts only
                // children of DomainNodeType. Each matching child's key is parsed as a guid, and a
                // non-guid key throws FormatException.
                if (scopeItemsTypes.Any(typeNode => typeNode.Equals(scopeItemNode.Value.NodeType, StringComparison.OrdinalIgnoreCase)))
                {
                    Guid scopeItemId = new Guid(scopeItemNode.Key);
                    scopeItemGuidList.Add(scopeItemId);
                }
            }
            return scopeItemGuidList;
        }

        /// <summary>
        /// Matches on the scope item's node name string. It returns at the first hit in dictionary
        /// order. containerId receives the container's ContainerName attribute rather than its key,
        /// and stays empty when nothing is found.
        /// </summary>
        public static bool IsExistScopeItem(string scopeItemGuid, out string containerId, bool checkEnabledState = true)
        {
            KeyValuePair<string, IACNode> currentContainerNode = new KeyValuePair<string, IACNode>();
            containerId = string.Empty;
            var containersList = ConfigServerFactory.GetInstance()
                .RetrieveByPath(ConfigServerNames.ManagedObjectsPath).ChildrenDict
                .Where(x => x.Value.GetNodeType().EqualsOrdinalIgnoreCase(ConfigServerNames.ManagedObjectNodeType));
            
            foreach (var containersItem in containersList)
            {

                currentContainerNode = containersItem;                

                var auditedSysNode = currentContainerNode.Value.CheckChildByName(ConfigServerNames.AuditedSystemsRootName);

                if (auditedSysNode == null)
                    continue;

                // auditedsystem list 
                var auditedSysList = auditedSysNode.ChildrenDict.Where(a => a.Value.GetNodeType().EqualsOrdinalIgnoreCase(ConfigServerNames.AuditSystemNodeType));

                foreach (var auditedSys in auditedSysList)
                {
                    // If an audited system has no scope items node, the null-conditional operator
                    // gives null instead of throwing.
                    IACNode scopeitmeNode = auditedSys.Value.CheckChildByName(ConfigServerNames.ScopeItemsNodeName)?.CheckChildByName(scopeItemGuid);

                    // With checkEnabledState, a hit under a disabled audited system or disabled
                    // container is skipped and the search moves on. A later enabled match can
                    // still succeed.
                    if (checkEnabledState)
                    {
                        if (scopeitmeNode == null ||
                            !auditedSys.Value.GetAttributeBool(ConfigServerNames.AuditedSystemEnabledAttribute) ||
                            !currentContainerNode.Value.GetAttributeBool(ConfigServerNames.ContainerEnabled))
                            continue;

                        containerId = currentContainerNode.Value.GetAttribute(ConfigServerNames.ContainerName).GetString();

                        return true;
                    }

                    // Without the enabled check, any node found returns true.
                    if (scopeitmeNode != null)
                    {
                        containerId = currentContainerNode.Value.GetAttribute(ConfigServerNames.ContainerName).GetString();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same walk as IsExistScopeItem, but it takes a Guid and also returns the audited system
        /// id.
        /// </summary>
        public static bool ScopeItemExists(Guid scope, out string containerName, out Guid auditedSystem, bool checkEnabledState = true)
        {
            KeyValuePair<string, IACNode> currentContainerNode = new KeyValuePair<string, IACNode>();
            containerName = string.Empty;
            auditedSystem = Guid.Empty;

            var containersList = ConfigServerFactory.GetInstance()
                .RetrieveByPath(ConfigServerNames.ManagedObjectsPath).ChildrenDict
                .Where(x => x.Value.GetNodeType().EqualsOrdinalIgnoreCase(ConfigServerNames.ManagedObjectNodeType));

            foreach (var containersItem in containersList)
            {
                currentContainerNode = containersItem;

                var auditedSysNode = currentContainerNode.Value.CheckChildByName(ConfigServerNames.AuditedSystemsRootName);

                if (auditedSysNode == null)
                    continue;

                // auditedsystem list 
                var auditedSysList = auditedSysNode.ChildrenDict
                    .Where(a => a.Value.GetNodeType().EqualsOrdinalIgnoreCase(ConfigServerNames.AuditSystemNodeType));

                foreach (var auditedSys in auditedSysList)
                {
                    // The guid is looked up by its ToString() form, which is lowercase and
                    // hyphenated.
                    IACNode scopeitmeNode = auditedSys.Value.CheckChildByName(ConfigServerNames.ScopeItemsNodeName)?.CheckChildByName(scope.ToString());

                    if (checkEnabledState)
                    {
                        if (scopeitmeNode == null ||
                            !auditedSys.Value.GetAttributeBool(ConfigServerNames.AuditedSystemEnabledAttribute) ||
                            !currentContainerNode.Value.GetAttributeBool(ConfigServerNames.ContainerEnabled))
                            continue;

                        containerName = currentContainerNode.Value.GetAttribute(ConfigServerNames.ContainerName).GetString();
                        // The audited system's key is parsed as a guid, and a non-guid key throws.
                        auditedSystem = new Guid(auditedSys.Key);

                        return true;
                    }

                    if (scopeitmeNode != null)
                    {
                        containerName = currentContainerNode.Value.GetAttribute(ConfigServerNames.ContainerName).GetString();
                        auditedSystem = new Guid(auditedSys.Key);

                        return true;
                    }
                }
            }
            // On a miss, both outputs keep their empty defaults.
            return false;
        }

    }
}
