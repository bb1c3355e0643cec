// Written from its callers (ServiceClientFactory) and its contract (ISharePointDataService, the one
// 171's ManagementService serves): the host's client of an instance's farm data service, missing
// from the tree. Every member forwards to the channel, like the other clients beside it.
using System;
using System.Collections.Generic;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;
using EllaVan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Services;

namespace Ellavan.Spa.Services.SpaServiceHost.Clients
{
    internal class SharePointDataServiceClient : ClientBaseEx<ISharePointDataService>, ISharePointDataService
    {
        public SharePointDataServiceClient(System.Configuration.Configuration configuration)
            : base(configuration)
        {
        }

        public Farm GetFarm()
        {
            return Channel.GetFarm();
        }

        public ICollection<WebApplication> GetWebApplications(Guid farmId)
        {
            return Channel.GetWebApplications(farmId);
        }

        public ICollection<Site> GetSites(Guid webAppId)
        {
            return Channel.GetSites(webAppId);
        }

        public WebSite GetRootWebSite(SiteKey siteKey)
        {
            return Channel.GetRootWebSite(siteKey);
        }

        public ICollection<WebSiteConfiguration> GetAllWebSites(SiteKey siteKey)
        {
            return Channel.GetAllWebSites(siteKey);
        }

        public ICollection<WebSite> GetChildWebSites(WebSiteKey webSiteKey)
        {
            return Channel.GetChildWebSites(webSiteKey);
        }

        public ICollection<List> GetLists(WebSiteKey webSiteKey, HashSet<ListTemplateType> includeFilter, HashSet<ListTemplateType> excludeFilter)
        {
            return Channel.GetLists(webSiteKey, includeFilter, excludeFilter);
        }

        public ListItemCollection GetChildItems(ListKey listKey, uint maxItems)
        {
            return Channel.GetChildItems(listKey, maxItems);
        }

        public ListItemCollection GetNextChildItems(ListKey listKey, uint maxItems, string lastPageInfo)
        {
            return Channel.GetNextChildItems(listKey, maxItems, lastPageInfo);
        }

        public ListItemCollection GetFolderChildItems(FolderKey folderKey, uint maxItems)
        {
            return Channel.GetFolderChildItems(folderKey, maxItems);
        }

        public ListItemCollection GetFolderNextChildItems(FolderKey folderKey, uint maxItems, string lastPageInfo)
        {
            return Channel.GetFolderNextChildItems(folderKey, maxItems, lastPageInfo);
        }

        public ICollection<BlockedSolution> GetBlockedSolutions(Guid farmId)
        {
            return Channel.GetBlockedSolutions(farmId);
        }

        public SecurityEventCollection GetSecurityEvents(SecurityEventFilter filter)
        {
            return Channel.GetSecurityEvents(filter);
        }

        public HashSet<SharePointGroup> GetGroups(SiteKey siteKey)
        {
            return Channel.GetGroups(siteKey);
        }

        public HashSet<SharePointRole> GetRoles(SiteKey siteKey)
        {
            return Channel.GetRoles(siteKey);
        }

        public SiteCollectionConfiguration GetSiteConfiguration(SiteKey siteKey)
        {
            return Channel.GetSiteConfiguration(siteKey);
        }

        public AuditEventCollection GetAuditEvents(AuditEventFilter filter)
        {
            return Channel.GetAuditEvents(filter);
        }

        public ViewEventCollection GetViewEvents(ViewEventFilter filter)
        {
            return Channel.GetViewEvents(filter);
        }

        public ICollection<SiteData> GetSitesData(Guid webAppId, HashSet<Guid> sites)
        {
            return Channel.GetSitesData(webAppId, sites);
        }

        public ICollection<WebAppData> GetWebAppsData(Guid farmId)
        {
            return Channel.GetWebAppsData(farmId);
        }

        public FarmData GetFarmData(Guid farmId)
        {
            return Channel.GetFarmData(farmId);
        }

        public ICollection<ServerData> GetServersData(Guid farmId)
        {
            return Channel.GetServersData(farmId);
        }

        public string GetServiceForestName()
        {
            return Channel.GetServiceForestName();
        }

        public string GetServiceMachineName()
        {
            return Channel.GetServiceMachineName();
        }

        public Version GetSharePointPackageVersion()
        {
            return Channel.GetSharePointPackageVersion();
        }

        public Version GetSharePointBuildVersion()
        {
            return Channel.GetSharePointBuildVersion();
        }

        public WebApplication GetWebApplicationByUrl(Guid farmId, string url)
        {
            return Channel.GetWebApplicationByUrl(farmId, url);
        }

        public Site GetSiteCollectionByUrl(Guid farmId, string url)
        {
            return Channel.GetSiteCollectionByUrl(farmId, url);
        }

        public WebSiteConfiguration GetWebSiteByUrl(Guid farmId, string url)
        {
            return Channel.GetWebSiteByUrl(farmId, url);
        }

        public WebApplication GetParentWebApplication(Guid farmId, Guid siteId)
        {
            return Channel.GetParentWebApplication(farmId, siteId);
        }

        public WebApplication GetCentralAdminWebApp(Guid farmId)
        {
            return Channel.GetCentralAdminWebApp(farmId);
        }

        public int DeleteEvents(SiteKey site, DateTime endTime)
        {
            return Channel.DeleteEvents(site, endTime);
        }
    }
}
