/*
 * Wraps an IAuditItemFactory and forwards every Create overload to it unchanged. Creating a site
 * audit item also records that site's storage usage and read-only flag, keyed by the Id of the
 * returned item. Callers read these values from SiteStatisticsSiteAuditItems after items have been
 * created.
 */
namespace Ellavan.Spa.Sit.CollectUsageStatistics.AuditItem
{
    using System;
    using System.Collections.Generic;

    using Ellavan.SharePoint.Audit.Services.Interfaces;
    using EllaVan.SharePoint.Audit.Services.Interfaces;
    using Ellavan.Spa.Core.Audit;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Services.Interfaces;

    internal class AuditItemFactorySiteDataHolder : IAuditItemFactory
    {
        private readonly Dictionary<Guid, StatisticsSiteAuditItem> _siteStatisticsSiteAuditItems;

        private readonly IAuditItemFactory _auditItemFactory;

        public AuditItemFactorySiteDataHolder(IAuditItemFactory auditItemFactory)
        {
            _siteStatisticsSiteAuditItems = new Dictionary<Guid, StatisticsSiteAuditItem>();
            _auditItemFactory = Throw.IfNullElseReturn(auditItemFactory, nameof(auditItemFactory));
        }

        /// <summary>
        /// Returns the live dictionary, so callers see later additions and can change its contents.
        /// </summary>
        public Dictionary<Guid, StatisticsSiteAuditItem> SiteStatisticsSiteAuditItems { get { return _siteStatisticsSiteAuditItems; } }

        public SnapshotAuditItem Create() => _auditItemFactory.Create();

        public FarmAuditItem Create(Farm farm) => _auditItemFactory.Create(farm);

        public WebAppAuditItem Create(WebApplication webApplication) => _auditItemFactory.Create(webApplication);

        public SiteAuditItem Create(Site site, bool includeTitle, bool includeStatistics)
        {
            // The key is the Id of the item returned by the wrapped factory, not a value read from
            // the site.
            var siteAuditItem = _auditItemFactory.Create(site, includeTitle, includeStatistics);

            // Only the first creation for a given Id is recorded. Later creations for the same Id
            // keep the earlier storage usage and read-only values instead of overwriting them.
            if (!_siteStatisticsSiteAuditItems.ContainsKey(siteAuditItem.Id))
            {
                _siteStatisticsSiteAuditItems.Add(siteAuditItem.Id, new StatisticsSiteAuditItem(site.StorageUsage, site.IsReadOnly));
            }

            return siteAuditItem;
        }

        public WebAuditItem Create(WebSiteConfiguration webSiteConfiguration, bool enableAlerts) => _auditItemFactory.Create(webSiteConfiguration, enableAlerts);
    }
}
