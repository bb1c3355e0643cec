/*
 * Reads the summary-notification options of one container. The node is fetched from the
 * configuration server on first use and then cached, and both flag properties read attributes from
 * it with false as the fallback.
 */
using System;
using Ellavan.AuditCore;


namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class SummaryNotificationConfigurationLoader
    {
        protected readonly IConfigServer configServer;
        protected readonly Guid containerGuid;
        protected readonly Guid scopeItemsGuid;

        public SummaryNotificationConfigurationLoader(IConfigServer configServer, Guid containerGuid)
        {
            this.configServer = configServer;
            this.containerGuid = containerGuid;
        }

        protected IACNode notificationNode;
        public IACNode SummaryNotificationNode 
        {
            get
            {
                // Only a non-null result is cached; if the lookup returns null, the next access
                // asks the server again.
                if (notificationNode == null)
                {
                    notificationNode = EllavanAuditorNodesProvider.GetContainerSummaryNotificationNode(configServer, containerGuid);
                }
                
                return notificationNode;
            }
        }
        
        public bool AttachDetailsAsCSV
        {
            get 
            {
                return SummaryNotificationNode.GetAttributeBool(ConfigServerNames.ContainerAttachDetailsAsCSV, false);
            }
        }

        public bool CompressAttachments
        {
            get
            {
                return SummaryNotificationNode.GetAttributeBool(ConfigServerNames.ContainerCompressAttachments, false);
            }
        }
   }
        
}
