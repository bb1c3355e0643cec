/*
 * Fills the failed and successful logon flags of a collected-action settings object from the
 * CollectedActions child of the audited system node. When that child node is missing, failed
 * logons are enabled and successful logons disabled. When it exists, each attribute is read with
 * the same values as defaults for a missing attribute, so a node with no attributes gives the same
 * result as no node.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.O365.AzureAd.ConfigurationDataModel;

namespace Ellavan.O365.AzureAd.ConfigurationServerHelpers
{
    internal class AzureAdAuditingScopeSettingsUpdater
    {
        private readonly Guid _auditedSystemId;
        private readonly Guid _scopeId;

        private readonly IConfigServer _configServer;

        public AzureAdAuditingScopeSettingsUpdater(IConfigServer configServer,
                                                 Guid auditedSystemId,
                                                 Guid scopeId)
        {
            _auditedSystemId = auditedSystemId;
            _scopeId = scopeId;

            _configServer = configServer;
        }

        /// <summary>
        /// Changes the passed object instead of returning a new one, so the caller keeps ownership
        /// of the settings instance.
        /// </summary>
        public void AuditingScopeSettings(AzureAdCollectedActionSettings collectedActionSettings)
        {
            var collectedActionsNode =
                EllavanAuditorNodesProvider.GetAuditedSystemNode(_configServer, _scopeId, _auditedSystemId)
                                           .CheckChildByName(AzureAdConfigServerNames.CollectedActionsNodeName);
            // These fallback values are written as literals but match FailedLogons and
            // SuccessfulLogons in AzureAdConfigurationDefaultValues.
            if (collectedActionsNode == null)
            {
                collectedActionSettings.FailedLogons = true;
                collectedActionSettings.SuccessfulLogons = false;
            }
            else
            {
                collectedActionSettings.FailedLogons =
                    collectedActionsNode.GetAttributeBool(AzureAdConfigServerNames.CollectedActionsFailedLogonsAttribute, true);

                collectedActionSettings.SuccessfulLogons =
                    collectedActionsNode.GetAttributeBool(AzureAdConfigServerNames.CollectedActionsSuccessfulLogonsAttribute, false);
            }
        }
    }
}
