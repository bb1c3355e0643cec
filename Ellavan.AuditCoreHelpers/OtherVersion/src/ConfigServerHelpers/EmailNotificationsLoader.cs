/*
 * Exposes the shared SMTP notification settings kept at one fixed common path. The node is
 * retrieved on the first property access through EmailNotificationsNode and then cached, but each
 * property reads its attribute afresh on every call. UserName and Password check that the
 * attribute exists and fall back to empty values; the other properties read their attributes
 * directly with no fallback.
 */
using System;
using System.Security;
using Ellavan.AuditCore;
using Ellavan.Common.Services.Security;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class EmailNotificationsLoader
    {
        protected IConfigServer configServer;
        protected IACNode emailNotificationsNode;
        public EmailNotificationsLoader(IConfigServer configServer)
        {
            this.configServer = configServer;
        }
    
        public string SmtpServer { get{return EmailNotificationsNode.GetAttributeString(ConfigServerNames.SmtpServer);}}
        public int PortNumber { get { return EmailNotificationsNode.GetAttributeInt32(ConfigServerNames.PortNumber); } }
        public string SenderAddress { get{return EmailNotificationsNode.GetAttributeString(ConfigServerNames.SenderAddress);}}
        public bool SmtpAuthentication { get { return EmailNotificationsNode.GetAttributeBool(ConfigServerNames.SmtpAuthentication); } }
        public string UserName
        {
            get{
                // Presence is checked first so that an absent user name yields an empty string.
                IACNodeAttribute attr = EmailNotificationsNode.CheckAttribute(ConfigServerNames.UserName);
                if (attr != null)
                    return attr.GetString();
                return String.Empty;
               }
        }
        public SecureString Password
        {
            get
            {
                IACNodeAttribute attr = EmailNotificationsNode.CheckAttribute(ConfigServerNames.Password);
                if (attr != null)
                   return SecureStringServices.StringToSecureString(attr.GetString());

                return SecureStringServices.StringToSecureString(String.Empty);
            }
        }
        public bool Ssl { get { return EmailNotificationsNode.GetAttributeBool(ConfigServerNames.Ssl); } }
        public bool ImplicitSsl { get { return EmailNotificationsNode.GetAttributeBool(ConfigServerNames.ImplicitSsl); } }
        public IACNode EmailNotificationsNode
        {
            get
            {
                // The path has no container or system part, so every instance reads the same node;
                // a null result is not cached and is retried on the next access.
                if (emailNotificationsNode == null)
                    emailNotificationsNode = configServer.RetrieveByPath(ConfigServerNames.CommonEmailNotificationsPath);
                return emailNotificationsNode;
            }
        }
    }
}
