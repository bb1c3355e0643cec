/*
 * Locates nodes of the configuration tree for containers, audited systems, scope items and data
 * classification. Most methods fill a ConfigServerNames template with guids through string.Format
 * and pass the result to RetrieveByPath. The account-info and scope-items helpers first fetch a
 * parent node and then look up a named child. They return null when the parent is null or the
 * child is missing. Scope items are found without knowing their audited system, by trying each
 * audited system of the container in turn.
 */
using System;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.Services;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public static class EllavanAuditorNodesProvider
    {
        #region containers

        /// <summary>
        /// Example: the container guid fills {0}, giving
        /// \Configuration\ManagedObjects\ChildByGuidId('&lt;guid&gt;'), with the guid in its
        /// default hyphenated form.
        /// </summary>
        public static IACNode GetContainerNode(IConfigServer configServer, Guid containerGuid)
        {
            var containerNodePath = string.Format(
                ConfigServerNames.ContainerConstrustedPath, containerGuid.ToString());

            return configServer.RetrieveByPath(containerNodePath);
        }

        /// <summary>
        /// Returns null both when the container node is null and when it has no AccountInfo child,
        /// so callers cannot tell these cases apart.
        /// </summary>
        public static IACNode GetContainerAccountInfoNode(IConfigServer configServer, Guid containerGuid)
        {
            IACNode accountInfoNode = null;
            var containerNode = GetContainerNode(configServer, containerGuid);

            if (containerNode != null)
            {
                accountInfoNode =
                    containerNode.CheckChildByName(ConfigServerNames.ContainerAccountInfoNode);
            }

            return accountInfoNode;
        }

        public static IACNode GetContainerSummaryNotificationNode(IConfigServer configServer, Guid containerGuid)
        {
            var summaryNotificationNodePath = string.Format(
                ConfigServerNames.SummaryNotificationConstrustedPath, containerGuid.ToString());

            return configServer.RetrieveByPath(summaryNotificationNodePath);
        }

        public static IACNode GetContainerReportingSettingsNode(IConfigServer configServer, Guid containerGuid)
        {
            var reportingSettingsNodePath = string.Format(
                ConfigServerNames.ContainerReportingSettingsConstrustedPath, containerGuid.ToString());

            return configServer.RetrieveByPath(reportingSettingsNodePath);
        }

        /// <summary>
        /// The template takes two arguments: the container guid fills {0} and the audited system
        /// guid fills {1}.
        /// </summary>
        public static IACNode GetContainerStateInTimeSettingsNode(
            IConfigServer configServer, Guid containerGuid, Guid auditedSystemGuid)
        {
            var reportingSettingsNodePath = string.Format(
                ConfigServerNames.StateInTimeReportingConstructedPath,
                containerGuid.ToString(), auditedSystemGuid.ToString());

            return configServer.RetrieveByPath(reportingSettingsNodePath);
        }

        #endregion

        #region audited systems

        public static IACNode GetAuditedSystemNode(IConfigServer configServer, Guid containerGuid, Guid auditedSystemGuid)
        {
            // The audited system is passed as a Guid. string.Format renders it through ToString(),
            // the same hyphenated form as the container guid.
            var auditedSystemNodePath = string.Format(
                ConfigServerNames.AuditedSystemConstrustedPath,
                containerGuid.ToString(), auditedSystemGuid);

            return configServer.RetrieveByPath(auditedSystemNodePath);
        }

        public static IACNode GetScopeItemsRootNode(IConfigServer configServer, Guid containerGuid, Guid auditedSystemGuid)
        {
            IACNode scopeItemsRootNode = null;
            var auditedSystemNode = GetAuditedSystemNode(configServer, containerGuid, auditedSystemGuid);

            if (auditedSystemNode != null)
            {
                scopeItemsRootNode = auditedSystemNode.CheckChildByName(ConfigServerNames.ScopeItemsNodeName);
            }

            return scopeItemsRootNode;
        }

        #endregion

        #region scope items

        public static IACNode GetScopeItemNode(IConfigServer configServer, Guid containerGuid, Guid scopeGuid)
        {
            // Overload that discards the audited system node found during the search.
            return GetScopeItemNode(configServer, containerGuid, scopeGuid, out var auditedSystem);
        }

        public static IACNode GetScopeItemNode(
            IConfigServer configServer, Guid containerGuid, Guid scopeGuid,
            out IACNode auditedSystem)
        {
            // Set first, so it stays null when no audited system holds the scope item.
            auditedSystem = null;
            var auditedSystemsNodePath = string.Format(ConfigServerNames.AuditedSystemsConstrustedPath, containerGuid.ToString());
            // Every child of the container's AuditedSystems node is a candidate holder of the
            // scope item.
            var allNodes = configServer.RetrieveByPath(auditedSystemsNodePath).ChildrenDict.Values;

            // exclude non audit system nodes.
            foreach (var systemNode in allNodes.Where(a => a.GetNodeType().EqualsOrdinalIgnoreCase(ConfigServerNames.AuditSystemNodeType)))
            {
                // The child's Name, not a guid, fills {1}. Systems for which
                // RetrieveByPathIfExists gives null are passed over. The first system in
                // ChildrenDict order that has the scope item wins.
                var scopeItemNode = configServer.RetrieveByPathIfExists(string.Format(
                    ConfigServerNames.ScopeItemConstrustedPath,
                    containerGuid.ToString(),
                    systemNode.Name,
                    scopeGuid.ToString()));

                if (scopeItemNode != null)
                {
                    auditedSystem = systemNode;
                    return scopeItemNode;
                }
            }

            // Reached when no audited system of the container has a scope item with this guid.
            return null;
        }

        public static IACNode GetScopeItemAccountInfoNode(
            IConfigServer configServer, Guid containerGuid, Guid scopeItemsGuid)
        {
            IACNode accountInfoNode = null;
            var scopeItemNode = GetScopeItemNode(configServer, containerGuid, scopeItemsGuid);

            if (scopeItemNode != null)
            {
                // Same scope item lookup as GetScopeItemAppAccountInfoNode below. Only the child
                // name differs: AccountInfo here, ApplicationAccountInfo there.
                accountInfoNode = scopeItemNode.CheckChildByName(ConfigServerNames.ScopeItemsAccountInfoNode);
            }

            return accountInfoNode;
        }

        public static IACNode GetScopeItemAppAccountInfoNode(
            IConfigServer configServer, Guid containerGuid, Guid scopeItemsGuid)
        {
            IACNode accountInfoNode = null;
            var scopeItemNode = GetScopeItemNode(configServer, containerGuid, scopeItemsGuid);

            if (scopeItemNode != null)
            {
                accountInfoNode = scopeItemNode.CheckChildByName(ConfigServerNames.ScopeItemsAppAccountInfoNode);
            }

            return accountInfoNode;
        }

        #endregion

        #region DataClassification

        public static IACNode GetDataClassificationSettingsNode(IConfigServer configServer)
        {
            // A fixed path with no placeholders, independent of any container.
            return configServer.RetrieveByPath(ConfigServerNames.DataClassificationSettingsPath);
        }

        #endregion
    }
}
