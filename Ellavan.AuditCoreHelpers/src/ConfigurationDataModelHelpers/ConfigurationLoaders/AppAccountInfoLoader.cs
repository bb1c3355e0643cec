/*
 * Reads an application id and secret from the app account node of a scope item in a container,
 * turning the secret into a SecureString. When the node is missing, the outputs stay empty rather
 * than null. The fields are protected, so subclasses can read the same scope item.
 */
namespace Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers.ConfigurationLoaders
{
    using System;
    using System.Security;

    using Ellavan.AuditCore;
    using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
    using Ellavan.Common.Services.Security;

    public class AppAccountInfoLoader
    {
        protected readonly IConfigServer configServer;

        protected readonly Guid containerGuid;

        protected readonly Guid scopeItemGuid;

        public AppAccountInfoLoader(IConfigServer configServer, Guid containerGuid, Guid scopeItemGuid)
        {
            this.configServer = configServer;
            this.containerGuid = containerGuid;
            this.scopeItemGuid = scopeItemGuid;
        }

        public void ReadAppAccountInfo(
            out string appId,
            out SecureString appSecret)
        {
            // Both outputs are set first so that the early return below still hands back an empty
            // id and an empty, non-null SecureString.
            appId = string.Empty;
            appSecret = new SecureString();
            var node = EllavanAuditorNodesProvider.GetScopeItemAppAccountInfoNode(
                this.configServer,
                containerGuid,
                scopeItemGuid);
            if (node == null)
            {
                return;
            }

            appId = node.GetAttributeString(ConfigServerNames.AppId);
            // The secret passes through a plain string read from the node before being wrapped.
            appSecret = SecureStringServices.StringToSecureString(
                node.GetAttributeString(ConfigServerNames.AppSecret));
        }
    }
}
