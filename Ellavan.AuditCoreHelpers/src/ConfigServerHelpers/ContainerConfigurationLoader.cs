/*
 * Reads one container's settings from the configuration server: its node, its name attribute and
 * the recipients listed under its Emails child. The container node is fetched on first use and
 * kept, and every property goes through ContainerNode. A missing container therefore yields an
 * empty name and an empty recipient list rather than an exception.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class ContainerConfigurationLoader
    {
        protected readonly IConfigServer configServer;
        protected readonly Guid containerGuid;
        protected readonly Guid scopeItemsGuid;
        protected IACNode containerNode;

        #region constructors

        public ContainerConfigurationLoader(IConfigServer configServer, Guid containerGuid)
        {
            this.configServer = configServer;
            this.containerGuid = containerGuid;
        }

        #endregion

        #region properties

        public IACNode ContainerNode
        {
            get
            {
                // Only a non-null node is cached; when the lookup returns null, the next read asks
                // the server again.
                if (containerNode == null)
                {
                    containerNode = EllavanAuditorNodesProvider.GetContainerNode(configServer, containerGuid);
                }

                return containerNode;
            }
        }

        public Guid ContainerId => containerGuid;

        public string ContainerName
        {
            get
            {
                if (ContainerNode == null)
                {
                    return string.Empty;
                }

                var attr = ContainerNode.CheckAttribute(ConfigServerNames.ContainerName);

                if (attr == null)
                {
                    return string.Empty;
                }

                return attr.GetString();
            }
        }

        public IList<MailAddressInfo> SummaryReportRecipients
        {
            get
            {
                if (ContainerNode == null)
                {
                    return new List<MailAddressInfo>();
                }

                // Recipients come from the container's Emails child, not from its
                // SummaryNotification node. A missing child gives an empty list through
                // LoadRecipients.
                var notificationNode = ContainerNode.CheckChildByName(ConfigServerNames.EmailsNode);
                return LoadRecipients(notificationNode);
            }
        }

        #endregion

        #region methods

        private IList<MailAddressInfo> LoadRecipients(IACNode notificationNode)
        {
            var retRecipients = new List<MailAddressInfo>();

            if (notificationNode == null)
            {
                return retRecipients;
            }

            retRecipients.Clear();
            // Produces one MailAddressInfo per child of the notification node, in the order
            // GetChildrenDict().Values yields them.
            retRecipients.AddRange(
                notificationNode.GetChildrenDict().Values.Select(ConvertTo));

            return retRecipients;
        }

        #endregion

        #region static

        /// <summary>
        /// Maps the recipient attribute to Mail, and the Enabled attribute to Checked, with false
        /// when that attribute is absent.
        /// </summary>
        public static MailAddressInfo ConvertTo(IACNode dataNode)
        {
            var mailInfo = new MailAddressInfo();
            mailInfo.Mail = dataNode.GetAttributeString(ConfigServerNames.MailRecipientNameAttribute);
            mailInfo.Checked = dataNode.GetAttributeBool(ConfigServerNames.MailRecipientEnableAttribute, false);
            return mailInfo;
        }

        #endregion
    }
}
