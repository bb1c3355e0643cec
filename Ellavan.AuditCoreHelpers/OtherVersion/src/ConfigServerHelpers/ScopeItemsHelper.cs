/*
 * Answers two lookups against the configuration tree and one against a fixed table.
 * TryGeScopeItemsTypes maps an audited-system id to its scope-item type names, using a static
 * table built on the first call. FindScopeItems lists the GUID-named children under the
 * scope-items root of one container and audited system. IsExistScopeItem searches every
 * managed-object container for a scope item with a given name and reports that container's name
 * when it finds one. The table is the only shared state; the tree lookups query the configuration
 * server on every call and keep nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.Common.Services;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class ScopeItemsHelper
    {
        /// <summary>
        /// Null until the first call to TryGeScopeItemsTypes, which builds it; nothing changes it
        /// afterwards.
        /// </summary>
        private static Dictionary<Guid, List<string>> scopeItemsTypesByAuditedSystemID;

        /// <summary>
        /// Returns true with the stored list for a known id, or false with null for any other id.
        /// The list handed back is the one held in the table, not a copy.
        /// </summary>
        public static bool TryGeScopeItemsTypes(Guid auditedSystemId, out IEnumerable<string> scopeItemsTypes)
        {
            // Two threads may both see null here and each build a table. Every table built holds
            // the same entries, so whichever write lands last gives the same lookups.
            if (scopeItemsTypesByAuditedSystemID == null)
            {
                Dictionary<Guid, List<string>> table = new Dictionary<Guid, List<string>>();
                // Six fixed ids, each mapped to one type name: two to "users", three to "machines"
                // and one to "sqlservers". Dictionary.Add throws on a repeated key, so each id
                // must appear only once.
                table.Add(new Guid(@"{5ADA29BA-8C1B-468D-A642-849E328E6FEF}"), new List<string>()
                {
                    "users"
                });
                table.Add(new Guid(@"{5ADA29BA-8C1B-468D-A642-849E328E6FFF}"), new List<string>()
                {
                    "users"
                });
                table.Add(new Guid(@"{D8C709F1-5675-45B8-9CA9-79EFFFF5FC32}"), new List<string>()
                {
                    "machines"
                });
                table.Add(new Guid(@"{D8C709F1-5675-45B8-9CA9-79EFFFF5FD04}"), new List<string>()
                {
                    "machines"
                });
                table.Add(new Guid(@"{D8C709F1-5675-45B8-9CA9-79EFFFF5FD61}"), new List<string>()
                {
                    "machines"
                });
                table.Add(new Guid(@"{D8C709F1-5675-45B8-9CA9-79FFFFF603D6}"), new List<string>()
                {
                    "sqlservers"
                });
                // Stores the table in the shared field only after all six entries have been added.
                Volatile.Write(ref scopeItemsTypesByAuditedSystemID, table);
            }

            List<string> sTypes;

            if (scopeItemsTypesByAuditedSystemID.TryGetValue(auditedSystemId, out sTypes))
            {
                scopeItemsTypes = sTypes;
                return true;
            }
            
            scopeItemsTypes = null;
            return false;
        }

        /// <summary>
        /// Returns an empty list when the scope-items root node is missing, so callers need no null
        /// check. Every child key must be a GUID string, because new Guid throws FormatException
        /// otherwise and the whole call fails instead of skipping that key.
        /// </summary>
        public static IEnumerable<Guid> FindScopeItems(IConfigServer configServer, Guid containerGuid, Guid auditedSystemId)
        {
            List<Guid> scopeIdList = new List<Guid>();
            Ellavan.AuditCore.IACNode scopeItemsRootNode = EllavanAuditorNodesProvider.GetScopeItemsRootNode(configServer, containerGuid, auditedSystemId);
            if (scopeItemsRootNode == null)
            {
                return scopeIdList;
            }
            foreach (KeyValuePair<string, Ellavan.AuditCore.IACNode> keyValuePair in scopeItemsRootNode.ChildrenDict) 
            {
                Guid result = new Guid(keyValuePair.Key);
                scopeIdList.Add(result);
            }
            return scopeIdList;
        }

        /// <summary>
        /// Returns true at the first container whose audit system holds a child named
        /// scopeItemGuid, and sets containerId to that container's ContainerName attribute;
        /// containerId stays the empty string when the result is false. When checkEnabledState is
        /// true, the audit system and the container must both be marked enabled as well; a disabled
        /// match is passed over and the search goes on.
        /// </summary>
        public static bool IsExistScopeItem(string scopeItemGuid, out string containerId, bool checkEnabledState = true)
        {
            containerId = string.Empty;
            // Reads the managed-objects root on every call through the factory's instance, not
            // through a server passed in by the caller.
            IDictionary<string, Ellavan.AuditCore.IACNode> childrenDict = ConfigServerFactory.GetInstance().RetrieveByPath(ConfigServerNames.ManagedObjectsPath).ChildrenDict;
            // Only children whose node type matches ManagedObjectNodeType are treated as
            // containers; all other children are skipped.
            foreach (KeyValuePair<string, Ellavan.AuditCore.IACNode> keyValuePair in childrenDict.Where(c => c.Value.GetNodeType().EqualsOrdinalIgnoreCase(ConfigServerNames.ManagedObjectNodeType)))
            {
                Ellavan.AuditCore.IACNode item = keyValuePair.Value;
                // A container without an audited-systems child cannot hold the item, so the loop
                // moves on to the next container.
                Ellavan.AuditCore.IACNode scopeItemsRootNode = item.CheckChildByName(ConfigServerNames.AuditedSystemsRootName);
                if (scopeItemsRootNode == null) continue;
                IEnumerable<KeyValuePair<string, Ellavan.AuditCore.IACNode>> auditSystems = scopeItemsRootNode.ChildrenDict.Where(c => c.Value.GetNodeType().EqualsOrdinalIgnoreCase(ConfigServerNames.AuditSystemNodeType));

                foreach (KeyValuePair<string, Ellavan.AuditCore.IACNode> auditSystemPair in auditSystems)
                {
                    // The ?. operator yields null when the audit system has no scope-items node,
                    // so a missing level at either depth ends as a null scopeItemNode instead of
                    // throwing.
                    Ellavan.AuditCore.IACNode scopeItemNode = auditSystemPair.Value.CheckChildByName(ConfigServerNames.ScopeItemsNodeName)?.CheckChildByName(scopeItemGuid);
                    if (checkEnabledState)
                    {
                        // Example: the item is found and the audit system is enabled, but the
                        // container is disabled; the test fails and the loop moves on to the next
                        // audit system.
                        if (scopeItemNode != null && auditSystemPair.Value.GetAttributeBool(ConfigServerNames.AuditedSystemEnabledAttribute) && item.GetAttributeBool(ConfigServerNames.ContainerEnabled))
                        {
                            containerId = item.GetAttribute(ConfigServerNames.ContainerName).GetString();
                            return true;
                        }
                    }
                    else
                    {
                        if (scopeItemNode != null)
                        {
                            containerId = item.GetAttribute(ConfigServerNames.ContainerName).GetString();
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
