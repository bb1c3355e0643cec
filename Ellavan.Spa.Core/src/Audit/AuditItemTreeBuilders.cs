// Written from their callers (171 ConfigurationSynchronizer; 147 SPAFarmStatisticsCollector,
// SPAWebAppsStatisticsCollector, SPASiteCollectionsStatisticsCollector): the builders of the audit-item
// tree of a farm from the SharePoint-side data service: the whole farm, chosen web applications, chosen
// site collections, chosen webs (view audit) and Central Administration. Objects in the exceptions
// (by kind, url and audit type) are left out.
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Services.Interfaces;
using EllaVan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Core.Audit
{
    public abstract class AuditItemTreeBuilder
    {
        protected AuditItemTreeBuilder(ISharePointDataService dataService, IAuditItemFactory auditItemFactory, IEnumerable<CustomAuditItem> exceptions, ICancellationToken cancellationToken)
        {
            DataService = dataService ?? throw new ArgumentNullException(nameof(dataService));
            AuditItemFactory = auditItemFactory ?? throw new ArgumentNullException(nameof(auditItemFactory));
            Exceptions = exceptions?.ToList() ?? new List<CustomAuditItem>();
            CancellationToken = cancellationToken ?? Ellavan.Common.Sit.Cancellation.CancellationToken.None;
        }

        protected ISharePointDataService DataService { get; }
        protected IAuditItemFactory AuditItemFactory { get; }
        protected IList<CustomAuditItem> Exceptions { get; }
        protected ICancellationToken CancellationToken { get; }
        /// <summary>Whether site collections (content) and webs (views) are taken.</summary>
        protected bool IsAuditContent { get; set; } = true;
        protected bool IsAuditView { get; set; }

        public FarmAuditItem Build()
        {
            var farm = DataService.GetFarm();
            var result = AuditItemFactory.Create(farm);
            result.WebApps.AddRange(GetWebAppItems(farm.Id).Where(_ => _.Sites.Count > 0));
            return result;
        }

        /// <summary>The web applications of the farm with the site collections this builder takes.</summary>
        protected abstract IEnumerable<WebAppAuditItem> GetWebAppItems(Guid farmId);

        protected bool IsExcluded(SharePointObjectType objectType, string url, SharePointAuditType auditType)
        {
            return Exceptions.Any(_ => _.ObjectType == objectType && (_.AuditType & auditType) != 0
                && string.Equals(_.Url?.TrimEnd('/'), url?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The web application item with the given sites that are not left out.</summary>
        protected WebAppAuditItem CreateWebApp(WebApplication webApplication, IEnumerable<Site> sites)
        {
            var webApp = AuditItemFactory.Create(webApplication);
            foreach (var site in sites)
            {
                CancellationToken.ThrowIfCancellationRequested();
                var siteItem = CreateSite(webApplication, site);
                if (siteItem != null)
                    webApp.Sites.Add(siteItem);
            }
            return webApp;
        }

        protected virtual SiteAuditItem CreateSite(WebApplication webApplication, Site site)
        {
            bool content = IsAuditContent && !IsExcluded(SharePointObjectType.SiteCollection, site.Url, SharePointAuditType.Content);
            bool view = IsAuditView && !IsExcluded(SharePointObjectType.SiteCollection, site.Url, SharePointAuditType.ViewApi);
            if (!content && !view)
                return null;
            var siteItem = AuditItemFactory.Create(site, true, true);
            if (!content)
                siteItem.ClearMonitoredOperations();
            if (view)
                AddWebs(siteItem, DataService.GetAllWebSites(new SiteKey(site.Id, webApplication.Id) { Url = site.Url }));
            return siteItem;
        }

        protected void AddWebs(SiteAuditItem siteItem, IEnumerable<WebSiteConfiguration> webs)
        {
            foreach (var web in webs ?? Enumerable.Empty<WebSiteConfiguration>())
            {
                if (!IsExcluded(SharePointObjectType.Web, web.Url, SharePointAuditType.ViewApi))
                    siteItem.Webs.Add(AuditItemFactory.Create(web, false));
            }
        }
    }

    /// <summary>Every web application of the farm but Central Administration.</summary>
    public class AuditItemTreeFarmBuilder : AuditItemTreeBuilder
    {
        public AuditItemTreeFarmBuilder(ISharePointDataService dataService, IAuditItemFactory auditItemFactory, IEnumerable<CustomAuditItem> exceptions, IDataSetWriter<Ellavan.Spa.Common.Core.Logging.LogEventInfo> logger, bool isAuditContent, bool isAuditView, ICancellationToken cancellationToken)
            : this(dataService, auditItemFactory, exceptions, isAuditContent, isAuditView, cancellationToken)
        {
        }

        public AuditItemTreeFarmBuilder(ISharePointDataService dataService, IAuditItemFactory auditItemFactory, IEnumerable<CustomAuditItem> exceptions, bool isAuditContent, bool isAuditView, ICancellationToken cancellationToken)
            : base(dataService, auditItemFactory, exceptions, cancellationToken)
        {
            IsAuditContent = isAuditContent;
            IsAuditView = isAuditView;
        }

        protected override IEnumerable<WebAppAuditItem> GetWebAppItems(Guid farmId)
        {
            return DataService.GetWebApplications(farmId)
                .Where(_ => !_.IsCentralAdministration && !IsExcluded(SharePointObjectType.WebApplication, _.Url, SharePointAuditType.Content))
                .Select(_ => CreateWebApp(_, DataService.GetSites(_.Id)))
                .ToList();
        }
    }

    /// <summary>The chosen web applications (by url).</summary>
    public class AuditItemTreeWebAppBuilder : AuditItemTreeBuilder
    {
        private readonly IEnumerable<string> _webApplications;

        public AuditItemTreeWebAppBuilder(ISharePointDataService dataService, IAuditItemFactory auditItemFactory, IEnumerable<string> webApplications, IEnumerable<CustomAuditItem> exceptions, IDataSetWriter<Ellavan.Spa.Common.Core.Logging.LogEventInfo> logger, ICancellationToken cancellationToken)
            : this(dataService, auditItemFactory, webApplications, exceptions, cancellationToken)
        {
        }

        public AuditItemTreeWebAppBuilder(ISharePointDataService dataService, IAuditItemFactory auditItemFactory, IEnumerable<string> webApplications, IEnumerable<CustomAuditItem> exceptions, ICancellationToken cancellationToken)
            : base(dataService, auditItemFactory, exceptions, cancellationToken)
        {
            _webApplications = webApplications ?? Enumerable.Empty<string>();
        }

        protected override IEnumerable<WebAppAuditItem> GetWebAppItems(Guid farmId)
        {
            var result = new List<WebAppAuditItem>();
            foreach (var url in _webApplications.Where(_ => !IsExcluded(SharePointObjectType.WebApplication, _, SharePointAuditType.Content)))
            {
                var webApplication = DataService.GetWebApplicationByUrl(farmId, url);
                if (webApplication != null)
                    result.Add(CreateWebApp(webApplication, DataService.GetSites(webApplication.Id)));
            }
            return result;
        }
    }

    /// <summary>The chosen site collections (by url), each under its web application.</summary>
    public class AuditItemTreeSiteBuilder : AuditItemTreeBuilder
    {
        private readonly IEnumerable<string> _siteCollections;

        public AuditItemTreeSiteBuilder(ISharePointDataService dataService, IAuditItemFactory auditItemFactory, IEnumerable<string> siteCollections, IEnumerable<CustomAuditItem> exceptions, IDataSetWriter<Ellavan.Spa.Common.Core.Logging.LogEventInfo> logger, ICancellationToken cancellationToken)
            : this(dataService, auditItemFactory, siteCollections, exceptions, cancellationToken)
        {
        }

        public AuditItemTreeSiteBuilder(ISharePointDataService dataService, IAuditItemFactory auditItemFactory, IEnumerable<string> siteCollections, IEnumerable<CustomAuditItem> exceptions, ICancellationToken cancellationToken)
            : base(dataService, auditItemFactory, exceptions, cancellationToken)
        {
            _siteCollections = siteCollections ?? Enumerable.Empty<string>();
        }

        protected override IEnumerable<WebAppAuditItem> GetWebAppItems(Guid farmId)
        {
            var result = new Dictionary<Guid, WebAppAuditItem>();
            foreach (var url in _siteCollections)
            {
                CancellationToken.ThrowIfCancellationRequested();
                var site = DataService.GetSiteCollectionByUrl(farmId, url);
                if (site == null)
                    continue;
                var webApplication = DataService.GetParentWebApplication(farmId, site.Id);
                if (!result.TryGetValue(webApplication.Id, out var webApp))
                    result.Add(webApplication.Id, webApp = CreateWebApp(webApplication, Enumerable.Empty<Site>()));
                var siteItem = CreateSite(webApplication, site);
                if (siteItem != null)
                    webApp.Sites.Add(siteItem);
            }
            return result.Values;
        }
    }

    /// <summary>The chosen webs (by url) for view audit, each under its site collection.</summary>
    public class AuditItemTreeWebSiteBuilder : AuditItemTreeBuilder
    {
        private readonly IEnumerable<string> _webs;

        public AuditItemTreeWebSiteBuilder(ISharePointDataService dataService, IAuditItemFactory auditItemFactory, IEnumerable<string> webs, IEnumerable<CustomAuditItem> exceptions, IDataSetWriter<Ellavan.Spa.Common.Core.Logging.LogEventInfo> logger, ICancellationToken cancellationToken)
            : base(dataService, auditItemFactory, exceptions, cancellationToken)
        {
            _webs = webs ?? Enumerable.Empty<string>();
            IsAuditContent = false;
            IsAuditView = true;
        }

        protected override IEnumerable<WebAppAuditItem> GetWebAppItems(Guid farmId)
        {
            var result = new Dictionary<Guid, WebAppAuditItem>();
            foreach (var url in _webs.Where(_ => !IsExcluded(SharePointObjectType.Web, _, SharePointAuditType.ViewApi)))
            {
                CancellationToken.ThrowIfCancellationRequested();
                var web = DataService.GetWebSiteByUrl(farmId, url);
                if (web == null)
                    continue;
                var webApplication = DataService.GetParentWebApplication(farmId, web.SiteId);
                if (!result.TryGetValue(webApplication.Id, out var webApp))
                    result.Add(webApplication.Id, webApp = CreateWebApp(webApplication, Enumerable.Empty<Site>()));
                var siteItem = webApp.Sites.FirstOrDefault(_ => _.Id == web.SiteId);
                if (siteItem == null)
                {
                    siteItem = AuditItemFactory.Create(new Site { Id = web.SiteId }, false, false);
                    siteItem.ClearMonitoredOperations();
                    webApp.Sites.Add(siteItem);
                }
                siteItem.Webs.Add(AuditItemFactory.Create(web, false));
            }
            return result.Values;
        }
    }

    /// <summary>The site collections of Central Administration, with their security audit.</summary>
    public class AuditItemTreeCentralAdminBuilder : AuditItemTreeBuilder
    {
        public AuditItemTreeCentralAdminBuilder(ISharePointDataService dataService, IAuditItemFactory auditItemFactory, IDataSetWriter<Ellavan.Spa.Common.Core.Logging.LogEventInfo> logger, ICancellationToken cancellationToken)
            : base(dataService, auditItemFactory, null, cancellationToken)
        {
        }

        protected override IEnumerable<WebAppAuditItem> GetWebAppItems(Guid farmId)
        {
            var webApplication = DataService.GetCentralAdminWebApp(farmId);
            if (webApplication == null)
                return Enumerable.Empty<WebAppAuditItem>();
            webApplication.IsCentralAdministration = true;
            var webApp = CreateWebApp(webApplication, DataService.GetSites(webApplication.Id));
            var security = (AuditItemFactory as AuditItemFactory)?.SiteCentralAdministrationSecurity ?? Ellavan.Spa.Services.Interfaces.SecurityOperations.All;
            foreach (var site in webApp.Sites)
            {
                site.ClearMonitoredOperations();
                site.Security = security;
            }
            return new[] { webApp };
        }
    }
}
