/*
 * Builds an audit item factory whose default operations follow a CommonConfiguration and wraps it
 * in AuditItemFactorySiteDataHolder. Items start as NotAudited with the configured log retention
 * and a time captured once per Get call. Site defaults are set only when content or security
 * auditing is on, and web defaults only when view auditing is enabled. Central administration
 * security is always All.
 */
namespace Ellavan.Spa.Sit.CollectUsageStatistics
{
    using System;

    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.ContextProvider;
    using Ellavan.Spa.Core.Audit;
    using Ellavan.Spa.Core.Configurations;
    using Ellavan.Spa.Services.Interfaces;
    using Ellavan.Spa.Services.Interfaces.StateInTime;
    using Ellavan.Spa.Sit.CollectUsageStatistics.AuditItem;

    using ViewConfiguration = Ellavan.Spa.Services.Interfaces.StateInTime.ViewConfiguration;

    internal class AuditedItemFactoryProvider : IContextProvider<CommonConfiguration, AuditItemFactorySiteDataHolder>
    {
        public AuditItemFactorySiteDataHolder Get(CommonConfiguration config)
        {
            // DateTime.Now is read once here, so every item from this factory uses the same
            // captured time.
            var auditItemStateFactory = new AuditItemFactory(
                AuditItemState.NotAudited,
                config.DefaultSiteCollectionLogRetention,
                new FixedDateTimeProvider(DateTime.Now));

            if (config.AuditContentEvents || config.AuditSecurityEvents)
            {
                // Content on and security off gives the default site operations with security
                // None. Content off and security on gives an empty model with security All.
                var siteOperationsModel = config.AuditContentEvents ? AuditItemDefaultOperations.GetDefaultSiteOperations() : new SiteOperationsModel();

                var securityOperations = config.AuditSecurityEvents ? SecurityOperations.All : SecurityOperations.None;

                siteOperationsModel.SecurityOperations = securityOperations;

                auditItemStateFactory.SiteDefaultOperations.Assign(siteOperationsModel);
            }
            if (config.ViewConfiguration.Enabled)
            {
                var webOperationsModel = GetWebOperationsModel(config);
                auditItemStateFactory.WebDefaultOperations.Assign(webOperationsModel);
            }
            // Placed after both conditional blocks, so it applies whatever the auditing flags are.
            auditItemStateFactory.SiteCentralAdministrationSecurity = SecurityOperations.All;

            return new AuditItemFactorySiteDataHolder(auditItemStateFactory);
        }

        private static WebOperationsModel GetWebOperationsModel(CommonConfiguration config)
        {
            // The filter starts as web-only, and AuditChildWebSites adds the child-subsites flag,
            // so both flags are then set together.
            WebLevelViewWebOperationFilters webLevelViewWebOperationFilters = WebLevelViewWebOperationFilters.ApplyToWebOnly;

            var webOperationsModel = AuditItemDefaultOperations.GetDefaultWebOperations();

            // Web-level defaults carry no security operations, since security auditing is
            // configured only at site level.
            webOperationsModel.SecurityOperations = SecurityOperations.None;

            if (config.ViewConfiguration.AuditChildWebSites)
            {
                webLevelViewWebOperationFilters = webLevelViewWebOperationFilters | WebLevelViewWebOperationFilters.ApplyToChildSubsitesOnly;
            }

            // The view operation is turned on with the filter built above.
            var auditOperationModel = new AuditOperationModel<bool, WebLevelViewWebOperationFilters>
            {
                OperationFilter = webLevelViewWebOperationFilters, Operation = true
            };

            webOperationsModel.AuditView = auditOperationModel;

        return webOperationsModel;
        }
		}
}
