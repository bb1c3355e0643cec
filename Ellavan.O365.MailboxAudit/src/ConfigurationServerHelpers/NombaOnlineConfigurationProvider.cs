/*
 * Builds one NombaOnlineSettings object by filling its three parts in turn: common settings for
 * the Exchange Online audited system, audit-system settings for the container, and scope settings
 * for the container and its scope items. The two GUIDs given at construction choose the container
 * and the scope items. One config server instance from the factory serves both the common and the
 * scope updaters.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.O365.ExchangeOnlineResources;
using System;

namespace Ellavan.O365.MailboxAudit.ConfigurationServerHelpers
{
    public class NombaOnlineConfigurationProvider
    {
        private readonly Guid containerGuid;
        private readonly Guid scopeItemsGuid;

        public NombaOnlineConfigurationProvider(Guid containerGuid, Guid scopeItemsGuid)
        {
            this.containerGuid = containerGuid;
            this.scopeItemsGuid = scopeItemsGuid;
        }

        /// <summary>
        /// Parsed once from the resource string when the type initializes, so a malformed string
        /// fails on first use of the class.
        /// </summary>
        public static readonly Guid ExchangeOnlineAuditedSystemGuid = new Guid(CollectorResources.AuditedSystemGuidString);

        public NombaOnlineSettings GetConfiguration()
        {
            IConfigServer configServer = ConfigServerFactory.GetInstance();
            NombaOnlineSettings result = new NombaOnlineSettings();
            CommonSettingsUpdater commonSettingsUpdater = new CommonSettingsUpdater(configServer, ExchangeOnlineAuditedSystemGuid);
            // The accumulated updater wraps the plain common updater and writes into
            // result.CommonSettings in place.
            new CommonSettingsUpdaterAccumulated(ExchangeOnlineAuditedSystemGuid, commonSettingsUpdater).UpdateCommonSettings(result.CommonSettings);
            NombaOnlineAuditSystemUpdater auditSystemUpdater = new NombaOnlineAuditSystemUpdater(containerGuid);
            // Only the container GUID is passed here; the config server instance is not.
            auditSystemUpdater.UpdateNombaAuditSystem(result.AuditSystemSettings);
            new ScopeCommonSettingsUpdater(configServer, containerGuid, scopeItemsGuid).UpdateSettings(result.ScopeSettings);
            return result;
        }
    }
}
