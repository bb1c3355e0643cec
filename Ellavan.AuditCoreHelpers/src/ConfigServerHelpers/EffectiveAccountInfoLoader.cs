/*
 * Finds the user name and password for one scope item by trying three levels of the configuration
 * tree. The scope item's own AccountInfo node comes first, then the container's AccountInfo node,
 * then the common AccountInfo under CommonSettings. The first level that applies supplies both
 * values. The password is returned as a SecureString built from the stored text.
 */
using Ellavan.AuditCore;
using Ellavan.Common.Services.Security;
using System;
using System.Security;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class EffectiveAccountInfoLoader
    {
        protected readonly IConfigServer configServer;
        protected readonly Guid containerGuid;
        protected readonly Guid scopeItemGuid;

        #region constructors

        public EffectiveAccountInfoLoader(IConfigServer configServer, Guid containerGuid, Guid scopeItemGuid)
        {
            this.configServer = configServer;
            this.containerGuid = containerGuid;
            this.scopeItemGuid = scopeItemGuid;
        }

        #endregion

        #region methods

        public void ReadAccountInfo(out string userName, out SecureString password)
        {
            var accountInfoNode = EllavanAuditorNodesProvider.GetScopeItemAccountInfoNode(configServer, containerGuid, scopeItemGuid);

            if (accountInfoNode != null)
            {
                var accountInfoUseDefaultAttribute = accountInfoNode.CheckAttribute(ConfigServerNames.ManagedObjectUseDefaultAccountAttribute);

                // The scope item's credentials are used when UseDefault is absent or false. Only
                // UseDefault set to true passes on to the container level; a missing AccountInfo
                // node does the same.
                if (accountInfoUseDefaultAttribute == null || (accountInfoUseDefaultAttribute != null && !accountInfoUseDefaultAttribute.GetBool()))
                {
                    userName = accountInfoNode.GetAttributeString(ConfigServerNames.UserName);
                    password = SecureStringServices.StringToSecureString(accountInfoNode.GetAttributeString(ConfigServerNames.Password));
                    return;
                }
            }

            //check container account info
            var containerAccountInfoNode = EllavanAuditorNodesProvider.GetContainerAccountInfoNode(configServer, containerGuid);

            // The container's AccountInfo is used whenever it exists; its UseDefault attribute is
            // not read.
            if (containerAccountInfoNode != null)
            {
                userName = containerAccountInfoNode.GetAttributeString(ConfigServerNames.UserName);
                password = SecureStringServices.StringToSecureString(containerAccountInfoNode.GetAttributeString(ConfigServerNames.Password));
                return;
            }

            // CommonAccountInfoPath has no placeholder, so the container guid does not change the
            // path retrieved for this last level.
            var currentAccountInfoNode = configServer.RetrieveByPath(
                string.Format(ConfigServerNames.CommonAccountInfoPath, containerGuid.ToString()));
            userName = currentAccountInfoNode.GetAttributeString(ConfigServerNames.UserName);
            password = SecureStringServices.StringToSecureString(currentAccountInfoNode.GetAttributeString(ConfigServerNames.Password));
        }
        #endregion
    }
}
