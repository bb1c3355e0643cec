/*
 * Exposes SharePoint farm, site, list, item, event and version queries as a WCF service by
 * forwarding each call unchanged to an ISharePointDataService held in a CustomResourceWrapper. The
 * wrapper is the class's only state. It is set once during construction, either built from the
 * hosting configuration of the current operation context or handed in by the caller. Every
 * operation calls Get() on it per request and returns that result as is. Dispose passes disposal
 * on to the wrapper.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using EllaVan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.SpaService;

namespace Ellavan.Spa.Services
{
	/// <summary>
	/// PerSession gives one instance, and so one wrapper, for each client session, and WCF disposes
	/// the instance when the session's instance context is released.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	[ErrorHandlerBehaviorAttribute(typeof(ErrorHandler<DefaultLogManager>), DefaultExceptionType = typeof(ServerRuntimeException))]
	public sealed class ManagementService : ISharePointDataService, IDisposable
	{
		/// <summary>
		/// The parameterless constructor is the one WCF uses, so it reads the current operation
		/// context to find the host's configuration.
		/// </summary>
		public ManagementService()
		{
			OperationContext operationContext = OperationContext.Current;
			EnsureInit(operationContext);
		}

		/// <summary>
		/// Lets a caller supply the wrapper directly, which skips the operation context and the
		/// host configuration.
		/// </summary>
		public ManagementService(CustomResourceWrapper<ISharePointDataService> service)
		{
			EnsureInit(service);
		}

		/// <summary>
		/// Builds the data service from the configuration found in the host parameters for this
		/// context, then stores it through the wrapper overload.
		/// </summary>
		private void EnsureInit(OperationContext ctx)
		{
			// The provider is created from the host's Configuration for this context, so the data
			// source follows the hosting setup and is not fixed in this class.
			ISharePointServiceProvider sharePointServiceProvider = ServiceHelper.GetSharePointServiceProvider(CustomServiceHostBase.GetParameters(ctx, true).Configuration);
			EnsureInit(sharePointServiceProvider.GetDataService());
		}

		/// <summary>
		/// Both constructors end here, so this is the single place where the field is assigned.
		/// </summary>
		private void EnsureInit(CustomResourceWrapper<ISharePointDataService> service)
		{
			_service = service;
		}

		/// <summary>
		/// Like every operation below, this resolves the inner service through Get() on each call
		/// rather than caching what Get() returns.
		/// </summary>
		public Farm GetFarm()
		{
			return _service.Get().GetFarm();
		}

		public ICollection<WebApplication> GetWebApplications(Guid farmId)
		{
			return _service.Get().GetWebApplications(farmId);
		}

		public ICollection<Site> GetSites(Guid webAppId)
		{
			return _service.Get().GetSites(webAppId);
		}

		public WebSite GetRootWebSite(SiteKey siteKey)
		{
			return _service.Get().GetRootWebSite(siteKey);
		}

		public ICollection<WebSiteConfiguration> GetAllWebSites(SiteKey siteKey)
		{
			return _service.Get().GetAllWebSites(siteKey);
		}

		public ICollection<WebSite> GetChildWebSites(WebSiteKey webSiteKey)
		{
			return _service.Get().GetChildWebSites(webSiteKey);
		}

		public ICollection<List> GetLists(WebSiteKey webSiteKey, HashSet<ListTemplateType> includeFilter, HashSet<ListTemplateType> excludeFilter)
		{
			return _service.Get().GetLists(webSiteKey, includeFilter, excludeFilter);
		}

		/// <summary>
		/// Fetches the first page of a list's items up to maxItems. GetNextChildItems adds a
		/// lastPageInfo string for continuing, and both pass every argument through untouched.
		/// </summary>
		public ListItemCollection GetChildItems(ListKey listKey, uint maxItems)
		{
			return _service.Get().GetChildItems(listKey, maxItems);
		}

		public ListItemCollection GetNextChildItems(ListKey listKey, uint maxItems, string lastPageInfo)
		{
			return _service.Get().GetNextChildItems(listKey, maxItems, lastPageInfo);
		}

		/// <summary>
		/// Folder paging mirrors the list paging pair, keyed by FolderKey instead of ListKey.
		/// </summary>
		public ListItemCollection GetFolderChildItems(FolderKey folderKey, uint maxItems)
		{
			return _service.Get().GetFolderChildItems(folderKey, maxItems);
		}

		public ListItemCollection GetFolderNextChildItems(FolderKey folderKey, uint maxItems, string lastPageInfo)
		{
			return _service.Get().GetFolderNextChildItems(folderKey, maxItems, lastPageInfo);
		}

		public ICollection<BlockedSolution> GetBlockedSolutions(Guid farmId)
		{
			return _service.Get().GetBlockedSolutions(farmId);
		}

		public SecurityEventCollection GetSecurityEvents(SecurityEventFilter filter)
		{
			return _service.Get().GetSecurityEvents(filter);
		}

		public HashSet<SharePointGroup> GetGroups(SiteKey siteKey)
		{
			return _service.Get().GetGroups(siteKey);
		}

		public HashSet<SharePointRole> GetRoles(SiteKey siteKey)
		{
			return _service.Get().GetRoles(siteKey);
		}

		public SiteCollectionConfiguration GetSiteConfiguration(SiteKey siteKey)
		{
			return _service.Get().GetSiteConfiguration(siteKey);
		}

		public AuditEventCollection GetAuditEvents(AuditEventFilter filter)
		{
			return _service.Get().GetAuditEvents(filter);
		}

		public ViewEventCollection GetViewEvents(ViewEventFilter filter)
		{
			return _service.Get().GetViewEvents(filter);
		}

		public ICollection<SiteData> GetSitesData(Guid webAppId, HashSet<Guid> sites)
		{
			return _service.Get().GetSitesData(webAppId, sites);
		}

		public ICollection<WebAppData> GetWebAppsData(Guid farmId)
		{
			return _service.Get().GetWebAppsData(farmId);
		}

		public FarmData GetFarmData(Guid farmId)
		{
			return _service.Get().GetFarmData(farmId);
		}

		public ICollection<ServerData> GetServersData(Guid farmId)
		{
			return _service.Get().GetServersData(farmId);
		}

		public string GetServiceForestName()
		{
			return _service.Get().GetServiceForestName();
		}

		public string GetServiceMachineName()
		{
			return _service.Get().GetServiceMachineName();
		}

		public Version GetSharePointPackageVersion()
		{
			return _service.Get().GetSharePointPackageVersion();
		}

		public Version GetSharePointBuildVersion()
		{
			return _service.Get().GetSharePointBuildVersion();
		}

		public WebApplication GetWebApplicationByUrl(Guid farmId, string url)
		{
			return _service.Get().GetWebApplicationByUrl(farmId, url);
		}

		public Site GetSiteCollectionByUrl(Guid farmId, string url)
		{
			return _service.Get().GetSiteCollectionByUrl(farmId, url);
		}

		public WebSiteConfiguration GetWebSiteByUrl(Guid farmId, string url)
		{
			return _service.Get().GetWebSiteByUrl(farmId, url);
		}

		public WebApplication GetParentWebApplication(Guid farmId, Guid siteId)
		{
			return _service.Get().GetParentWebApplication(farmId, siteId);
		}

		public WebApplication GetCentralAdminWebApp(Guid farmId)
		{
			return _service.Get().GetCentralAdminWebApp(farmId);
		}

		/// <summary>
		/// Returns the inner service's int result without change, and no filtering or checks happen
		/// here.
		/// </summary>
		public int DeleteEvents(SiteKey site, DateTime endTime)
		{
			return _service.Get().DeleteEvents(site, endTime);
		}

		/// <summary>
		/// Passes disposal on to the wrapper, which releases whatever the wrapper holds for this
		/// session.
		/// </summary>
		public void Dispose()
		{
			_service.Dispose();
		}

		/// <summary>
		/// Read by every forwarding method and by Dispose.
		/// </summary>
		private CustomResourceWrapper<ISharePointDataService> _service;
	}
}
