/*
 * Resolves the user name and password for one scope item by trying three levels in turn: the scope
 * item's own account node, the container's account node, and a common account path formatted with
 * the container GUID. The first level that applies supplies both values, and the password is
 * handed back wrapped in a SecureString.
 */
using System;
using System.Security;
using Ellavan.AuditCore;
using Ellavan.Common.Services.Security;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class EffectiveAccountInfoLoader
    {
        protected readonly IConfigServer configServer;
        protected readonly Guid containerGuid;
        protected readonly Guid auditedSystemGuid;
        protected readonly Guid scopeItemGuid;

        public EffectiveAccountInfoLoader(IConfigServer configServer, Guid containerGuid, Guid auditedSystemGuid, Guid scopeItemGuid)
        {
            this.configServer = configServer;
            this.containerGuid = containerGuid;
            this.auditedSystemGuid = auditedSystemGuid;
            this.scopeItemGuid = scopeItemGuid;
        }

        

        /// <summary>
        /// Example: the scope item account node exists but its use-default attribute is true, so it
        /// is skipped; if the container has an account node, its user name and password are
        /// returned and the common path is never read.
        /// </summary>
        public void ReadAccountInfo(out string userName, out SecureString password)
        {
            IACNode scopeItemAccountInfoNode = EllavanAuditorNodesProvider.GetScopeItemAccountInfoNode(configServer, containerGuid, auditedSystemGuid, scopeItemGuid);
            if (scopeItemAccountInfoNode != null)
            {
                IACNodeAttribute useDefaultAttribute = scopeItemAccountInfoNode.CheckAttribute(ConfigServerNames.ManagedObjectUseDefaultAccountAttribute);
                // A missing use-default attribute is treated as false, so a scope item account
                // node without it is used directly.
                if (useDefaultAttribute == null || (useDefaultAttribute != null && !useDefaultAttribute.GetBool()))
                {
                    userName = scopeItemAccountInfoNode.GetAttributeString(ConfigServerNames.UserName);
                    password = SecureStringServices.StringToSecureString(scopeItemAccountInfoNode.GetAttributeString(ConfigServerNames.Password));
                    return;
                }
            }

            IACNode containerAccountInfoNode = EllavanAuditorNodesProvider.GetContainerAccountInfoNode(configServer, containerGuid);
            if (containerAccountInfoNode != null)
            {
                userName = containerAccountInfoNode.GetAttributeString(ConfigServerNames.UserName);
                password = SecureStringServices.StringToSecureString(containerAccountInfoNode.GetAttributeString(ConfigServerNames.Password));
                return;
            }

            // Reached only when neither the scope item nor the container supplied an account.
            IACNode configNode = configServer.RetrieveByPath(String.Format(ConfigServerNames.CommonAccountInfoPath, containerGuid.ToString()));
            userName = configNode.GetAttributeString(ConfigServerNames.UserName);
            password = SecureStringServices.StringToSecureString(configNode.GetAttributeString(ConfigServerNames.Password));
        }

    }
}
