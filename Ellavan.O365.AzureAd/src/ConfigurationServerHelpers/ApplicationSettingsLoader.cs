/*
 * Reads and writes application settings on the account info child of a configuration server node,
 * which a node provider locates from the audited system, managed object and scope item ids. Load
 * reads the id, password and tenant attributes with empty-string defaults and converts the
 * password to a SecureString. Save writes all three back, turning the secret into a plain string,
 * and then calls Update on the provider. Both methods create the child node when it is absent, so
 * neither depends on an earlier call having created it.
 */
using System;
using System.Diagnostics;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers.ConfigurationLoaders;
using Ellavan.Common.Services.Security;

namespace Ellavan.O365.AzureAd.ConfigurationServerHelpers
{
    public class ApplicationSettingsLoader
    {
        private readonly ApplicationSettingsNodeProvider _nodeProvider;

        public ApplicationSettingsLoader(IConfigServer configServer,
                                         Guid managedObjectId,
                                         Guid scopeItemId,
                                         Guid auditedSystemId)
        {
            // The provider takes the audited system id first, then the managed object and scope
            // item ids, which differs from this constructor's parameter order.
            _nodeProvider = new ApplicationSettingsNodeProvider(configServer,
                                                                auditedSystemId,
                                                                managedObjectId,
                                                                scopeItemId);
        }

        public ApplicationSettings Load()
        {
            Trace.TraceInformation(@"Load application settings");
            // GetOrCreateChild means Load does not fail when the node is missing; a fresh node
            // yields empty strings for every attribute, so IsEmpty on the result returns true
            // because ApplicationId is empty.
            var rootNode = _nodeProvider.Node.GetOrCreateChild(ConfigServerNames.AccountInfoRootName);
            var settings = new ApplicationSettings
                           {
                               ApplicationId =
                                   rootNode.GetAttributeString(ConfigServerNames.ApplicationId,
                                                               string.Empty),

                               ApplicationSecret =
                                   SecureStringServices.StringToSecureString(
                                       rootNode.GetAttributeString(ConfigServerNames.Password,
                                                                   string.Empty)),

                               Tenant =
                                   rootNode.GetAttributeString(ConfigServerNames.Tenant, string.Empty)
                           };
            return settings;
        }

        public void Save(ApplicationSettings settings)
        {
            var rootNode = _nodeProvider.Node.GetOrCreateChild(ConfigServerNames.AccountInfoRootName);
            // The node type is set on every save, so a node first created here also gets its type
            // before the attributes are written.
            rootNode.SetType(ConfigServerNames.AccountInfoNodeType);

            rootNode.SetAttribute(ConfigServerNames.ApplicationId, settings.ApplicationId);
            rootNode.SetAttribute(ConfigServerNames.Password,
                                  SecureStringServices.SecureStringToString(settings.ApplicationSecret));
            rootNode.SetAttribute(ConfigServerNames.Tenant, settings.Tenant);

            // Update is called only after all three attributes have been set.
            _nodeProvider.Update();
        }
    }
}
