/*
 * Builds the Exchange Online settings of one container from the configuration server, and fixes
 * the audited system GUID that other classes use to identify Exchange Online.
 */
using System;
using Ellavan.Auditing.Services;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.O365.ExchangeOnlineResources;

namespace Ellavan.O365.ExchangeOnline.ConfigurationServerHelpers
{
    public class ExchangeOnlineConfigurationProvider
    {
        private readonly Guid containerGuid;
        private readonly Guid scopeItemsGuid;

        /// <summary>
        /// Parsed from a resource string when the type initializes; a malformed string would make
        /// the Guid constructor throw, and that error surfaces as a TypeInitializationException.
        /// </summary>
        public static readonly Guid ExchangeOnlineAuditedSystemGuid = new Guid(CollectorResources.AuditedSystemGuidString);

        public ExchangeOnlineConfigurationProvider(Guid containerGuid, Guid scopeItemsGuid)
        {
            this.containerGuid = containerGuid;
            this.scopeItemsGuid = scopeItemsGuid;
        }

        /// <summary>
        /// Builds a fresh settings object on every call and fills it in three steps from one config
        /// server instance: common settings for the audited system, then its per-container audit
        /// system settings, then the scope settings of the given scope items.
        /// </summary>
        public ExchangeOnlineSettings GetConfiguration()
        {
            var exchangeOnlineSettings = new ExchangeOnlineSettings();
            var configServer = ConfigServerFactory.GetInstance();
            var commonSettingsUpdater = new CommonSettingsUpdater(configServer, ExchangeOnlineAuditedSystemGuid);
            new CommonSettingsUpdaterAccumulated(ExchangeOnlineAuditedSystemGuid, commonSettingsUpdater)
                .UpdateCommonSettings(exchangeOnlineSettings.CommonSettings);
       
            new AuditSystemCommonSettingsUpdater(configServer, ExchangeOnlineAuditedSystemGuid, containerGuid)
                .UpdateAuditSystemCommonSettings(exchangeOnlineSettings.AuditSystemSettings);

            new ScopeCommonSettingsUpdater(configServer, containerGuid, scopeItemsGuid)
                .UpdateSettings(exchangeOnlineSettings.ScopeSettings);
            
            return exchangeOnlineSettings;
        }  
    }

    /// <summary>
    /// Names of the tracing node and its values for log size, file count and trace levels.
    /// </summary>
    public class TracingSettingsConfigServerNames
    {
        public static readonly string TracingSettingsNode = CollectorResources.TracingSettingsNode;
        public static readonly string LogSize = CollectorResources.TracingSettingsLogSize;
        public static readonly string FilesCount = CollectorResources.TracingSettingsFilesCount;
        public static readonly string TraceLevels = CollectorResources.TracingTracelevels;
    }
}
