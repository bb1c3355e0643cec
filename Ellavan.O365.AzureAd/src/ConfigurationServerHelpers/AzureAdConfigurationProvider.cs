/*
 * Builds the Azure AD settings for one container and scope item from the configuration server.
 * GetConfiguration first calls IsOffice365AuditedSystem, which checks that the scope item node
 * exists with the scope item node type and takes the audited system id from the name of the
 * managed object node returned with it. It then runs the common, accumulated common,
 * audited-system, scope and collected-action updaters in turn, each filling its own part of a new
 * AzureAdSettings. When the check fails it throws instead of returning settings.
 */
using System;

using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.O365.AzureAdResources;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.O365.AzureAd.ConfigurationServerHelpers
{
    /// <summary>
    /// Allows obtaining configuration settings, specific for Azure AD auditing
    /// </summary>
    public class AzureAdConfigurationProvider
    {
        /// <summary>
        /// Both values are parsed from resource strings when the type is first used; a malformed
        /// string there makes the type initializer throw.
        /// </summary>
        public static readonly Guid AzureAdAuditedSystemGuid = new Guid(CollectorResources.AuditedSystemGuidString);
        public static readonly Guid TeamsAuditedSystemGuid = new Guid(CollectorResources.MsTeamsAuditedSystemGuid);

        private readonly Guid _containerGuid;
        private readonly Guid _scopeItemsGuid;

        public AzureAdConfigurationProvider(Guid containerGuid, Guid scopeItemsGuid)
        {
            _containerGuid = containerGuid;
            _scopeItemsGuid = scopeItemsGuid;
        }

        /// <summary>
        /// Checks whether scope item specifies Office 365 audited system
        /// </summary>
        /// <param name="containerGuid">Container guid</param>
        /// <param name="scopeGuid">Scope item guid</param>
        public static bool IsOffice365AuditedSystem(Guid containerGuid,
                                                    Guid scopeGuid,
                                                    out Guid auditedSystem)
        {
            // Assigned first, so the out value is Guid.Empty whenever the scope node is missing or
            // has another type.
            auditedSystem = Guid.Empty;

            IACNode scopeNode = EllavanAuditorNodesProvider.GetScopeItemNode(ConfigServerFactory.GetInstance(),
                                                                             containerGuid, scopeGuid,
                                                                             out IACNode mo);
            
            // The node type comparison ignores case, and a null scope node short-circuits before
            // NodeType is read.
            var isOffice365AuditedSystem = scopeNode != null && scopeNode.NodeType.Equals(ConfigServerNames.ScopeItemNodeType, StringComparison.OrdinalIgnoreCase);
            if (isOffice365AuditedSystem)
            {
                // The parse result is ignored: if the managed object name is not a GUID, the
                // method still returns true and TryParse leaves auditedSystem as Guid.Empty.
                Guid.TryParse(mo.Name, out auditedSystem);
            }

            return isOffice365AuditedSystem;
        }

        /// <summary>
        /// Gets configuration settings for Azure AD specified by scope item
        /// </summary>
        public AzureAdSettings GetConfiguration()
        {
            var configServer = ConfigServerFactory.GetInstance();

            if (IsOffice365AuditedSystem(_containerGuid, _scopeItemsGuid, out Guid auditedSystem))
            {
                var settings = new AzureAdSettings();

                var commonSettingsUpdater = new CommonSettingsUpdater(configServer, auditedSystem);
                // Common settings go through the accumulated updater, keyed by the fixed Azure AD
                // audited system GUID and wrapping the updater for the audited system that was
                // found.
                new CommonSettingsUpdaterAccumulated(AzureAdAuditedSystemGuid, commonSettingsUpdater).UpdateCommonSettings(settings.CommonSettings);
                new AuditSystemCommonSettingsUpdater(configServer, auditedSystem, _containerGuid).UpdateAuditSystemCommonSettings(settings.AuditSystemSettings);
                new ScopeCommonSettingsUpdater(configServer, _containerGuid, _scopeItemsGuid).UpdateSettings(settings.ScopeSettings);

                // The container GUID is passed as the updater's scope id, so the CollectedActions
                // node is looked up with the container GUID.
                var azureAdAuditingScopeSettingsUpdater = new AzureAdAuditingScopeSettingsUpdater(configServer,
                                                                                                auditedSystem,
                                                                                                _containerGuid);
                azureAdAuditingScopeSettingsUpdater.AuditingScopeSettings(settings.CollectedActionSettings);

                return settings;
            }

            // A plain Exception is thrown, so callers cannot catch a narrower type for this case.
            throw new Exception(auditedSystem.Equals(Guid.Empty)
                                    ? Resources.Resources.AzureAdScopeItemNotAuditedSystem
                                    : $"Could not find audited system with id {auditedSystem}");
        }
    }
}
