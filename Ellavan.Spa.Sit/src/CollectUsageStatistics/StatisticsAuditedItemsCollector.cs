using System;
using System.Collections.Generic;
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Sit.CollectUsageStatistics.StatisticsItemsBuilder;

namespace Ellavan.Spa.Sit.CollectUsageStatistics
{
	/// <summary>
	/// Gathers the set of audited site collections for the farm, combining whole-farm or
	/// central-admin audit with explicitly selected web applications and sites.
	/// </summary>
	internal class StatisticsAuditedItemsCollector
	{
		private readonly ISharePointDataService _sharePointDataService;
		private readonly bool _auditAll;
		private readonly bool _auditCentralAdmins;
		private readonly IEnumerable<string> _includedSites;
		private readonly IEnumerable<string> _includedWebApps;
		private readonly IEnumerable<CustomAuditItem> _excludedItems;
		private readonly IAuditItemFactory _auditItemFactory;
		private readonly CancellationToken _cancellationToken;

		public StatisticsAuditedItemsCollector(
			ISharePointDataService sharePointDataService,
			bool auditAll,
			bool auditCentralAdmins,
			IEnumerable<string> includedSites,
			IEnumerable<string> includedWebApps,
			IEnumerable<CustomAuditItem> excludedItems,
			IAuditItemFactory auditItemFactory,
			ILog logger,
			CancellationToken cancellationToken)
		{
			_sharePointDataService = sharePointDataService;
			_auditAll = auditAll;
			_auditCentralAdmins = auditCentralAdmins;
			_includedSites = includedSites;
			_includedWebApps = includedWebApps;
			_excludedItems = excludedItems;
			_auditItemFactory = auditItemFactory;
			_cancellationToken = cancellationToken;
		}

		public HashSet<SiteAuditItem> GetAuditedSites()
		{
			var sites = new HashSet<SiteAuditItem>();
			var farmId = _sharePointDataService.GetFarm().Id;

			// With whole-farm audit only this pass runs. With central-admin audit alone, both this
			// pass and the selected-items pass below contribute sites to the same set.
			if (_auditAll || _auditCentralAdmins)
			{
				var sitesFromCentralAdmins = GetAuditedSitesOfCentralAdmins(_sharePointDataService, farmId);
				sites.AddRange(sitesFromCentralAdmins);
			}

			if (!_auditAll)
			{
				var sitesFromSelectedAuditItems = GetAuditedSitesFromSelectedAuditItems(_sharePointDataService, farmId);
				sites.AddRange(sitesFromSelectedAuditItems);
			}

			return sites;
		}

		/// <summary>
		/// Walks the web applications from the farm collector and unions their sites, skipping the
		/// central administration application itself.
		/// </summary>
		private HashSet<SiteAuditItem> GetAuditedSitesOfCentralAdmins(ISharePointDataService sharePointDataService, Guid farmId)
		{
			WebAppAuditItem webApp = null;
			var result = new HashSet<SiteAuditItem>();
			IStatisticsSharePointAuditedItemsCollector collector = new SPAFarmStatisticsCollector(
				sharePointDataService,
				_auditItemFactory,
				_excludedItems,
				_auditAll,
				_auditCentralAdmins,
				_cancellationToken);

			var allWebApps = collector.GetWebApps(farmId);
			foreach (var currentWebApp in allWebApps)
			{
				webApp = currentWebApp;
				if (webApp.IsCentralAdministration)
				{
					continue;
				}
				result.AddRange(webApp.Sites);
			}

			return result;
		}

		/// <summary>
		/// Unions sites from the selected web applications with sites from individually selected
		/// site collections. A site reached both ways is kept once only as far as SiteAuditItem's
		/// own equality allows, since the set uses the default comparer.
		/// </summary>
		private HashSet<SiteAuditItem> GetAuditedSitesFromSelectedAuditItems(ISharePointDataService sharePointDataService, Guid farmId)
		{
			WebAppAuditItem webApp = null;
			var result = new HashSet<SiteAuditItem>();

			IStatisticsSharePointAuditedItemsCollector webAppsCollectior = new SPAWebAppsStatisticsCollector(
				sharePointDataService,
				_auditItemFactory,
				_includedWebApps,
				_excludedItems,
				_cancellationToken);

			var selectedWebApps = webAppsCollectior.GetWebApps(farmId);
			foreach (var currentWebApp in selectedWebApps)
			{
				webApp = currentWebApp;

				// Central administration is skipped even when it was selected explicitly.
				if (webApp.IsCentralAdministration)
				{
					continue;
				}

				result.AddRange(webApp.Sites);
			}


			IStatisticsSharePointAuditedItemsCollector siteCollectionStatisticsCollector =
				new SPASiteCollectionsStatisticsCollector(
					sharePointDataService,
					_auditItemFactory,
					_includedSites,
					_excludedItems,
					_cancellationToken);

			var sites = siteCollectionStatisticsCollector.GetWebApps(farmId);
			foreach (var currentWebApp in sites)
			{
				webApp = currentWebApp;

				if (webApp.IsCentralAdministration)
				{
					continue;
				}

				result.AddRange(webApp.Sites);
			}

			return result;
		}

		/// <summary>
		/// Two items are equal when their Ids match; if either is null they are never equal.
		/// </summary>
		private sealed class SiteAuditItemIdComparer : IEqualityComparer<SiteAuditItem>
		{
			public bool Equals(SiteAuditItem first, SiteAuditItem second)
			{
				if (first != null && second != null)
				{
					return first.Id.Equals(second.Id);
				}
				return false;
			}

			public int GetHashCode(SiteAuditItem item)
			{
				return item.Id.GetHashCode();
			}
		}
	}
}
