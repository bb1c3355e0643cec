using System.Security;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Security;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    /// <summary>
    /// Class allows to load the common account info
    /// </summary>
    public class CommonAccountInfoLoader
    {
        #region Constructors

        public CommonAccountInfoLoader(IConfigServer configServer)
        {
            this.configServer = configServer;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the info about account.
        /// </summary>
        /// <value>The account info.</value>
        public AccountInfo AccountInfo
        {
            get
            {
                // A new AccountInfo is built on every read. Unlike the archive account, no
                // empty-string default is passed for missing attributes.
                return new AccountInfo
                           {
                               UserName = AccountInfoNode.GetAttributeString(ConfigServerNames.UserName),
                               Password = SecureStringServices.StringToSecureString(AccountInfoNode.GetAttributeString(ConfigServerNames.Password))
                           };
            }
        }

        /// <summary>
        /// Gets the node which contains account info
        /// </summary>
        /// <value>The account info node.</value>
        public IACNode AccountInfoNode
        {
            get
            {
                // The node is looked up once and reused by later reads.
                if (accountInfoNode == null)
                {
                    accountInfoNode = configServer.RetrieveByPath(ConfigServerNames.CommonAccountInfoPath);
                }
                return accountInfoNode;
            }
        }

        #endregion
        #region Fields

        protected IConfigServer configServer;
        protected IACNode accountInfoNode;

        #endregion
    }
}
