/*
 * Reads a container's display name and its summary-report mail recipients from the configuration
 * server. The container node is fetched through EllavanAuditorNodesProvider on first use of
 * ContainerNode and kept in containerNode, and every other property goes through that property. A
 * missing container, name attribute or emails node gives an empty string or an empty list rather
 * than an exception. Recipients are built by converting each child of the emails node with
 * ConvertTo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Security;
using Ellavan.AuditCore;
using Ellavan.Common.Services.Security;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;


namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class ContainerConfigurationLoader
    {
        protected readonly IConfigServer configServer;
        protected readonly Guid containerGuid;
        protected readonly Guid scopeItemsGuid;
        protected IACNode containerNode;
        public ContainerConfigurationLoader(IConfigServer configServer, Guid containerGuid)
        {
            this.configServer = configServer;
            this.containerGuid = containerGuid;
        }
        public IACNode ContainerNode
        {
            get
            {
                // A null lookup result is not remembered, so a missing container node is looked up
                // again on every access.
                if (containerNode == null)
                    containerNode = EllavanAuditorNodesProvider.GetContainerNode(configServer, containerGuid);
                return containerNode;
            }
        }

        public Guid ContainerId { get { return containerGuid; } }

        public string ContainerName
        {
            get
            {
                if (ContainerNode == null)
                    return String.Empty;
                IACNodeAttribute containerNameAttribute = ContainerNode.CheckAttribute(ConfigServerNames.ContainerName);
                if (containerNameAttribute == null)
                    return String.Empty;
                return containerNameAttribute.GetString();
            }
        }

        public IList<MailAddressInfo> SummaryReportRecipients
        {
            get
            {
                if (ContainerNode == null)
                    return new List<MailAddressInfo>();

                // CheckChildByName can yield null here; GetMailAddressesFromConfig turns that into
                // an empty list.
                IACNode recepientsRootNode = ContainerNode.CheckChildByName(ConfigServerNames.EmailsNode);
                return GetMailAddressesFromConfig(recepientsRootNode);
            }
        }

        private IList<MailAddressInfo> GetMailAddressesFromConfig(IACNode recepientsRootNode)
        {
            List<MailAddressInfo> recipients = new List<MailAddressInfo>();
            if (recepientsRootNode == null)
                return recipients;

            recipients.Clear();
            // Child names are dropped and only the child nodes are converted, in the order the
            // dictionary's Values enumerate them.
            recipients.AddRange(recepientsRootNode.GetChildrenDict().Values.Select(ConvertTo));
            return recipients;
        }

        /// <summary>
        /// Mail comes from the recipient-name attribute, and Checked falls back to false when the
        /// enable attribute is absent.
        /// </summary>
        public static MailAddressInfo ConvertTo(IACNode dataNode)
        {
            var recipient = new MailAddressInfo();
            recipient.Mail = dataNode.GetAttributeString(ConfigServerNames.MailRecipientNameAttribute);
            recipient.Checked = dataNode.GetAttributeBool(ConfigServerNames.MailRecipientEnableAttribute, false);
            return recipient;
        }
    }
}
