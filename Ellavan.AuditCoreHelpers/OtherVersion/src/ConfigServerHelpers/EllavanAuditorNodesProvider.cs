/*
 * Locates configuration nodes for containers, audited systems and scope items by filling path
 * templates from ConfigServerNames with GUIDs and passing the result to RetrieveByPath. Most
 * helpers go straight to a formatted path. The account-info and scope-items-root helpers first
 * fetch a parent node through another helper here, then take a named child, and return null when
 * the parent is missing. Several loaders in this folder call these helpers instead of building
 * paths themselves.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public static class EllavanAuditorNodesProvider
    {
    
        

        /// <summary>
        /// The path template takes the container GUID as its single argument.
        /// </summary>
        public static IACNode GetContainerNode(IConfigServer configServer, Guid containerGuid)
        {
            string path = String.Format(ConfigServerNames.ContainerConstrustedPath, containerGuid.ToString());
            IACNode configNode = configServer.RetrieveByPath(path);
            return configNode;
        }

        /// <summary>
        /// Two steps: fetch the container node by path, then its account-info child; null at either
        /// step gives null.
        /// </summary>
        public static IACNode GetContainerAccountInfoNode(IConfigServer configServer, Guid containerGuid)
        {
            IACNode configNode = null;
            IACNode containerNode = GetContainerNode(configServer, containerGuid);
            if (containerNode != null)
                configNode = containerNode.CheckChildByName(ConfigServerNames.ContainerAccountInfoNode);
            return configNode;
        }

        public static IACNode GetContainerSummaryNotificationNode(IConfigServer configServer, Guid containerGuid)
        {
            string path = String.Format(ConfigServerNames.SummaryNotificationConstrustedPath, containerGuid.ToString());
            IACNode configNode = configServer.RetrieveByPath(path);
            return configNode;
        }

        public static IACNode GetContainerReportingSettingsNode(IConfigServer configServer, Guid containerGuid)
        {
            string path = String.Format(ConfigServerNames.ContainerReportingSettingsConstrustedPath, containerGuid.ToString());
            IACNode configNode = configServer.RetrieveByPath(path);
            return configNode;
        }

        /// <summary>
        /// Placeholders are filled in order: {0} container GUID, {1} audited system GUID.
        /// </summary>
        public static IACNode GetContainerStateInTimeSettingsNode(IConfigServer configServer, Guid containerGuid, Guid auditedSystemGuid)
        {
            string path = String.Format(ConfigServerNames.StateInTimeReportingConstructedPath, containerGuid.ToString(), auditedSystemGuid.ToString());
            IACNode configNode = configServer.RetrieveByPath(path);
            return configNode;
        }

        public static IACNode GetAuditedSystemNode(IConfigServer configServer, Guid containerGuid, Guid auditedSystemGuid)
        {
            // The audited system GUID is passed as a Guid, not a string; String.Format renders it
            // in the same default hyphenated form that ToString produces, so the path text matches
            // the other helpers.
            string path = String.Format(ConfigServerNames.AuditedSystemConstrustedPath, containerGuid.ToString(), auditedSystemGuid);
            IACNode configNode = configServer.RetrieveByPath(path);
            return configNode;
        }

        /// <summary>
        /// Returns null when the audited system node or its scope-items child is absent.
        /// </summary>
        public static IACNode GetScopeItemsRootNode(IConfigServer configServer, Guid containerGuid, Guid auditedSystemGuid)
        {
            IACNode configNode = null;
            IACNode auditedSystemNode = GetAuditedSystemNode(configServer, containerGuid, auditedSystemGuid);
            if (auditedSystemNode != null)
                configNode = auditedSystemNode.CheckChildByName(ConfigServerNames.ScopeItemsNodeName);
            return configNode;
        }

        public static IACNode GetScopeItemNode(IConfigServer configServer, Guid containerGuid, Guid auditedSystemGuid, Guid scopeItemsGuid)
        {
            // Arguments fill the template in order: container, audited system, scope item.
            string path = String.Format(ConfigServerNames.ScopeItemConstrustedPath, containerGuid.ToString(), auditedSystemGuid, scopeItemsGuid.ToString());
            IACNode configNode = configServer.RetrieveByPath(path);
            return configNode;
        }

        /// <summary>
        /// Same two-step pattern as GetContainerAccountInfoNode, one level lower: scope item node
        /// first, then its account-info child.
        /// </summary>
        public static IACNode GetScopeItemAccountInfoNode(IConfigServer configServer, Guid containerGuid, Guid auditedSystemGuid, Guid scopeItemsGuid)
        {
            IACNode configNode = null;
            IACNode scopeItemNode = GetScopeItemNode(configServer, containerGuid, auditedSystemGuid, scopeItemsGuid);
            if (scopeItemNode != null)
                configNode = scopeItemNode.CheckChildByName(ConfigServerNames.ScopeItemsAccountInfoNode);
            return configNode;
        }
    }
}
