/*
 * Loads the shared account credentials from a fixed configuration path. The node is fetched lazily
 * and cached per instance, and each AccountInfo read builds a fresh object holding the user name
 * and a secure-string password.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Security;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class CommonAccountInfoLoader
    {
        protected IConfigServer configServer;
        protected IACNode accountInfoNode;

        public CommonAccountInfoLoader(IConfigServer configServer)
        {
            this.configServer = configServer;
        }

        public AccountInfo AccountInfo
        {
            get
            {
                // Every access creates a new AccountInfo and a new SecureString, so callers never
                // share one instance.
                return new AccountInfo
                {
                    UserName = AccountInfoNode.GetAttributeString(ConfigServerNames.UserName),
                    Password = SecureStringServices.StringToSecureString(AccountInfoNode.GetAttributeString(ConfigServerNames.Password)),
                };
            }
        }

        public IACNode AccountInfoNode
        {
            get
            {
                // A null node is not remembered, so a later access retries the lookup.
                if (accountInfoNode == null)
                {
                    accountInfoNode = configServer.RetrieveByPath(ConfigServerNames.CommonAccountInfoPath);
                }
                return accountInfoNode;
            }
        }
    }
}
