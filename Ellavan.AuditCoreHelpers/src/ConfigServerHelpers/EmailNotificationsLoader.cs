/*
 * Reads the SMTP settings of the common Emails node in the configuration tree. The node is
 * retrieved on first use through EmailNotificationsNode and kept for the loader's lifetime. Each
 * property reads its attribute from that node again on every access.
 */
using Ellavan.AuditCore;
using Ellavan.Common.Services.Security;
using System.Security;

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

        #region properties

        public string SmtpServer => EmailNotificationsNode.GetAttributeString(ConfigServerNames.SmtpServer);

        public int PortNumber => EmailNotificationsNode.GetAttributeInt32(ConfigServerNames.PortNumber);

        public string SenderAddress => EmailNotificationsNode.GetAttributeString(ConfigServerNames.SenderAddress);

        public bool SmtpAuthentication => EmailNotificationsNode.GetAttributeBool(ConfigServerNames.SmtpAuthentication);

        public string UserName
        {
            get
            {
                // User name and password fall back to empty text when their attributes are absent.
                // The other properties call the attribute getters directly, with no such fallback.
                var userNameAttribute = EmailNotificationsNode.CheckAttribute(ConfigServerNames.UserName);

                if (userNameAttribute != null)
                {
                    return userNameAttribute.GetString();
                }

                return string.Empty;
            }
        }

        public SecureString Password
        {
            get
            {
                // An absent password yields a SecureString built from empty text, not null.
                var passwordAttribute = EmailNotificationsNode.CheckAttribute(ConfigServerNames.Password);

                if (passwordAttribute != null)
                {
                    return SecureStringServices.StringToSecureString(passwordAttribute.GetString());
                }

                return SecureStringServices.StringToSecureString(string.Empty);
            }
        }

        public bool Ssl => EmailNotificationsNode.GetAttributeBool(ConfigServerNames.Ssl);

        public bool ImplicitSsl => EmailNotificationsNode.GetAttributeBool(ConfigServerNames.ImplicitSsl);

        public IACNode EmailNotificationsNode
        {
            get
            {
                // Only a non-null result is cached, so a null lookup is repeated on the next
                // access.
                if (emailNotificationsNode == null)
                {
                    emailNotificationsNode = configServer.RetrieveByPath(ConfigServerNames.CommonEmailNotificationsPath);
                }

                return emailNotificationsNode;
            }
        }

        #endregion
    }
}
