// Written from its callers in 171 (SpaInstanceHost, ConfigurationService, ConfigurationSynchronizer,
// DefaultDataCollectionTask, BackgroundTaskManager and the synchronization tasks) and modelled on its
// SharePoint Online twin (120 Ellavan.O365.Spa.Core.Logging.EventsHelper), whose ids it keeps where the
// event is the same one; the others take ids of their own (3240 up). The health-log events of the
// on-premises SharePoint auditor's instance service.
using System;
using System.Globalization;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Core.Logging
{
    /// <summary>Each factory returns a new LogEventInfo; the id, category and level are fixed per failure kind.</summary>
    public static class EventsHelper
    {
        public static LogEventInfo GetUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3205,
                Category = (int)TaskCategory.General,
                Level = LogEventLevel.Fatal
            };
        }

        public static LogEventInfo GetConfigurationServiceCommunicationError(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3206,
                Category = (int)TaskCategory.General,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo CannotStoreEventsToAuditArchiveEvent(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3207,
                Category = (int)TaskCategory.General,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetIncompleteSyncTaskEvent()
        {
            return new LogEventInfo()
            {
                Id = 3208,
                Category = (int)TaskCategory.General,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetGenerateRepositoryReportUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3215,
                Category = (int)TaskCategory.Report,
                Level = LogEventLevel.Fatal
            };
        }

        public static LogEventInfo GetStartServiceEvent(string itemValue)
        {
            return new LogEventInfo(itemValue)
            {
                Id = 3240,
                Category = (int)TaskCategory.General,
                Level = LogEventLevel.Info
            };
        }

        public static LogEventInfo GetStopServiceEvent(string itemValue)
        {
            return new LogEventInfo(itemValue)
            {
                Id = 3241,
                Category = (int)TaskCategory.General,
                Level = LogEventLevel.Info
            };
        }

        public static LogEventInfo GetProviderEnabledEvent()
        {
            return new LogEventInfo()
            {
                Id = 3242,
                Category = (int)TaskCategory.General,
                Level = LogEventLevel.Info
            };
        }

        public static LogEventInfo GetProviderDisabledEvent()
        {
            return new LogEventInfo()
            {
                Id = 3243,
                Category = (int)TaskCategory.General,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetSetRemoteConfigurationError(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3244,
                Category = (int)TaskCategory.General,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetDuplicateItemWarning(string itemValue)
        {
            return new LogEventInfo(itemValue)
            {
                Id = 3245,
                Category = (int)TaskCategory.General,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetAgentNotFoundEvent(string centralAdministrationUrl)
        {
            return new LogEventInfo(centralAdministrationUrl)
            {
                Id = 3246,
                Category = (int)TaskCategory.General,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetDeployAgentEvent(string errorMsg, string targetComputer, string centralAdministrationUrl)
        {
            return new LogEventInfo(errorMsg, targetComputer, centralAdministrationUrl)
            {
                Id = 3247,
                Category = (int)TaskCategory.General,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetVersionMismatchEvent(Version expectedVersion, Version actualVersion)
        {
            return new LogEventInfo(Text(expectedVersion), Text(actualVersion))
            {
                Id = 3248,
                Category = (int)TaskCategory.General,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetCollectContentEventsUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3250,
                Category = (int)TaskCategory.Common,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetCollectSecurityEventsUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3251,
                Category = (int)TaskCategory.Common,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo GetCollectViewEventsUnexpectedError(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3252,
                Category = (int)TaskCategory.Common,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo CannotUpdateSecurityCacheEvent(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3253,
                Category = (int)TaskCategory.Common,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo CannotCollectSnapshotEvent(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3254,
                Category = (int)TaskCategory.Report,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo CannotGetSharePointGroupsEvent(SiteKey key, string errorMsg)
        {
            return new LogEventInfo(Text(key?.Id), errorMsg)
            {
                Id = 3255,
                Category = (int)TaskCategory.Common,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo CannotGetSharePointRolesEvent(SiteKey key, string errorMsg)
        {
            return new LogEventInfo(Text(key?.Id), errorMsg)
            {
                Id = 3256,
                Category = (int)TaskCategory.Common,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo CannotDeleteSharePointEvents(SiteKey key, string errorMsg)
        {
            return new LogEventInfo(Text(key?.Id), errorMsg)
            {
                Id = 3257,
                Category = (int)TaskCategory.Common,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo CannotGetSharePointSiteConfigurationError(SiteKey key, string errorMsg)
        {
            return new LogEventInfo(Text(key?.Id), errorMsg)
            {
                Id = 3258,
                Category = (int)TaskCategory.Common,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo CannotAddSiteConfigurationEvent(SiteKey key, string errorMsg)
        {
            return new LogEventInfo(Text(key?.Id), errorMsg)
            {
                Id = 3260,
                Category = (int)TaskCategory.General,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo CannotAddSiteOperationsEvent(SiteKey key, string errorMsg)
        {
            return new LogEventInfo(Text(key?.Id), errorMsg)
            {
                Id = 3261,
                Category = (int)TaskCategory.General,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo CannotRemoveSiteConfigurationEvent(SiteKey key, string errorMsg)
        {
            return new LogEventInfo(Text(key?.Id), errorMsg)
            {
                Id = 3262,
                Category = (int)TaskCategory.General,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo CannotRemoveSiteOperationsEvent(SiteKey key, string errorMsg)
        {
            return new LogEventInfo(Text(key?.Id), errorMsg)
            {
                Id = 3263,
                Category = (int)TaskCategory.General,
                Level = LogEventLevel.Error
            };
        }

        public static LogEventInfo InvalidSharePointLogTrimPeriodEvent(int defaultRetention)
        {
            return new LogEventInfo(Text(defaultRetention))
            {
                Id = 3264,
                Category = (int)TaskCategory.General,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo InvalidSiteCollectionSecurityConfigurationEvent(Guid siteId)
        {
            return new LogEventInfo(Text(siteId))
            {
                Id = 3265,
                Category = (int)TaskCategory.General,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo InvalidSiteCollectionAuditViewConfigurationEvent(Guid siteId)
        {
            return new LogEventInfo(Text(siteId))
            {
                Id = 3266,
                Category = (int)TaskCategory.General,
                Level = LogEventLevel.Warn
            };
        }

        public static LogEventInfo GetLoadRecordError(string errorMsg)
        {
            return new LogEventInfo(errorMsg)
            {
                Id = 3217,
                Category = (int)TaskCategory.Report,
                Level = LogEventLevel.Fatal
            };
        }

        public static LogEventInfo GetServiceFailedError(string serviceName, string errorMsg)
        {
            return new LogEventInfo(serviceName, errorMsg)
            {
                Id = 3267,
                Category = (int)TaskCategory.General,
                Level = LogEventLevel.Fatal
            };
        }

        private static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
