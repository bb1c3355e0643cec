/*
 * Lazily fetches a container's summary notification node and exposes two attachment flags. Both
 * flags are false when the node or the attribute is missing.
 */
using Ellavan.AuditCore;
using System;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class SummaryNotificationConfigurationLoader
    {
        protected readonly IConfigServer configServer;
        protected readonly Guid containerGuid;
        protected readonly Guid scopeItemsGuid;
        protected IACNode notificationNode;

        public SummaryNotificationConfigurationLoader(IConfigServer configServer, Guid containerGuid)
        {
            this.configServer = configServer;
            this.containerGuid = containerGuid;
        }

        public IACNode SummaryNotificationNode
        {
            get
            {
                // A null result is not cached, so the provider is called again on each access
                // until a node is found.
                if (notificationNode == null)
                {
                    notificationNode = EllavanAuditorNodesProvider.GetContainerSummaryNotificationNode(configServer, containerGuid);
                }
                return notificationNode;
            }
        }

        /// <summary>
        /// The null-conditional operator together with ?? false gives false when no notification
        /// node exists.
        /// </summary>
        public bool AttachDetailsAsCSV => SummaryNotificationNode?.GetAttributeBool(ConfigServerNames.ContainerAttachDetailsAsCSV, false) ?? false;

        public bool CompressAttachments => SummaryNotificationNode?.GetAttributeBool(ConfigServerNames.ContainerCompressAttachments, false) ?? false;
    }
}
