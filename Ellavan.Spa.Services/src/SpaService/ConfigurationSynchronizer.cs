/*
 * Builds the audit configuration the service should have and pushes it to the configuration
 * service when it is needed. First it clones the stored configuration and rebuilds the farm audit
 * tree from SharePoint data services, using the common settings, the selected audit items and the
 * exclusion lists. It merges that tree onto the clone and compares the result with the stored
 * data, with the live settings of each site collection, and with what the farm configuration
 * service reports. It then sends the result through SetAuditConfiguration, unless
 * SynchronizeOnlyWhenChanged lets it skip, and deletes view-event caches of site collections that
 * dropped out. Reads of the shared managed configuration run inside ExecuteWithLock and take
 * copies, so the slow SharePoint calls run without holding that lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Text;
using Common.Logging;
using EllaVan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.Omits;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;
using AuditConfiguration = Ellavan.Spa.Services.Interfaces.AuditConfiguration;
using IConfigurationService = Ellavan.Spa.Services.Interfaces.IConfigurationService;
using SecurityOperations = Ellavan.Spa.Services.Interfaces.SecurityOperations;
using SharePointAuditConfiguration = Ellavan.SharePoint.Audit.Services.Interfaces.AuditConfiguration;
using SharePointConfigurationService = Ellavan.SharePoint.Audit.Services.Interfaces.IConfigurationService;
using SharePointSecurityOperations = Ellavan.SharePoint.Audit.Services.Interfaces.SecurityOperations;

namespace Ellavan.Spa.Services.SpaService
{
	/// <summary>
	/// Callers set SynchronizeOnlyWhenChanged and ForceUpdateConfiguration before calling
	/// Synchronize. Each Synchronize call does the whole build, compare and push pass again from
	/// the start.
	/// </summary>
	internal class ConfigurationSynchronizer : IConfigurationSynchronizer
	{
		private static readonly ILog m_log = LogManager.GetCurrentClassLogger();

		private readonly IManagedObjectConfiguration m_managedConfiguration;

		private readonly ISharePointServiceProvider m_serviceProvider;

		private readonly ICacheDataManager m_cacheManager;

		private readonly IDataSetWriter<LogEventInfo> m_logger;

		private readonly ICreationPolicy<CustomResourceWrapper<IConfigurationService>> m_configurationServiceCreationPolicy;

		/// <summary>
		/// Checked with ThrowIfCancellationRequested between the main steps and before each site
		/// comparison. It is also passed into every tree builder, so a cancel can stop a pass
		/// partway through.
		/// </summary>
		private readonly CancellationToken m_cToken;

		/// <summary>
		/// False by default, so Synchronize pushes on every call. When true, the push is skipped
		/// only when every check in Synchronize finds nothing to do.
		/// </summary>
		public bool SynchronizeOnlyWhenChanged
		{
			get;
			set;
		}

		/// <summary>
		/// Passed unchanged as the second argument of SetAuditConfiguration on every push.
		/// </summary>
		public bool ForceUpdateConfiguration
		{
			get;
			set;
		}

		public ConfigurationSynchronizer(IManagedObjectConfiguration managedConfiguration, ISharePointServiceProvider serviceProvider, ICacheDataManager cacheManager, IDataSetWriter<LogEventInfo> logger, CancellationToken cToken)
		{
			m_managedConfiguration = managedConfiguration;
			m_serviceProvider = serviceProvider;
			// Each Create on this policy opens a new SharePoint configuration service through
			// serviceProvider.GetConfigurationService and wraps it in a ConfigurationService.
			m_configurationServiceCreationPolicy = new ConfigurationServiceCreationPolicy(new CreationPolicyAdapter<CustomResourceWrapper<SharePointConfigurationService>>(serviceProvider.GetConfigurationService), managedConfiguration, logger);
			m_cacheManager = cacheManager;
			m_logger = logger;
			m_cToken = cToken;
			SynchronizeOnlyWhenChanged = false;
			ForceUpdateConfiguration = false;
		}

		public void Synchronize()
		{
			m_log.Debug("Update configuration.");
			// A clone taken under the lock. Later steps work on their own copy and never touch the
			// shared configuration.
			AuditConfiguration currentConfig = m_managedConfiguration.ExecuteWithLock(GetCurrentConfiguration);
			// Rebuilds the farm tree from SharePoint, which is the slow part of the pass. This
			// step runs outside the lock.
			AuditConfiguration localMonitoredConfig = CreateLocalMonitoredConfig(currentConfig);
			m_cToken.ThrowIfCancellationRequested();
			// Both settings are read in one locked call, so they come from the same state of the
			// configuration.
			var localCommonConfig = m_managedConfiguration.ExecuteWithLock(() => new
			{
				IsAutoAuditEnabled = m_managedConfiguration.CommonConfiguration.AutomaticAuditConfiguration, 
				DefaultLogTrimminRetention = m_managedConfiguration.CommonConfiguration.DefaultSiteCollectionLogRetention
			});
			// IsMonitoredConfigurationEqual always runs, because it is the left operand, so its
			// warnings and log events are raised even when automatic audit is off. dataWasChanged
			// can only be true when automatic audit is enabled.
			bool dataWasChanged = !IsMonitoredConfigurationEqual(localMonitoredConfig.MonitoredConfiguration, currentConfig.MonitoredConfiguration, localCommonConfig.IsAutoAuditEnabled, m_serviceProvider, localCommonConfig.DefaultLogTrimminRetention) && localCommonConfig.IsAutoAuditEnabled;
			// The push is skipped only when all of these hold: SynchronizeOnlyWhenChanged is true,
			// no data change, no error item, no item in progress, and no difference from the farm.
			// On top of that, the configurations must be equal or a Monitored item must exist.
			// Example: all checks are clean, the configurations differ, and one site is Monitored,
			// so the push is skipped. When SynchronizeOnlyWhenChanged is false, short-circuiting
			// skips every later check, including the farm service call in IsNeedImportFromFarm.
			if (!(SynchronizeOnlyWhenChanged && !dataWasChanged && !IsAutoAuditErrorExist(currentConfig.MonitoredConfiguration) && !IsItemsInProgressExist(currentConfig.MonitoredConfiguration) && !IsNeedImportFromFarm(localMonitoredConfig, m_serviceProvider) && (IsAuditConfigurationEqual(currentConfig, localMonitoredConfig) || IsMonitoredSiteExist(currentConfig.MonitoredConfiguration))))
			{
				m_log.Debug("Update configuration - changes exist.");
				m_cToken.ThrowIfCancellationRequested();
				SetNewConfigurationToSPA(localMonitoredConfig);
				// Runs after the push, using the pre-push clone as the old state.
				RefreshActiveViewApiCache(currentConfig, localMonitoredConfig);
			}
		}

		/// <summary>
		/// Deletes the view-event cache of each site collection that is in the stored configuration
		/// but not in the new one. Example: current {A, B}, new {B}, so only A's cache is deleted.
		/// Sites that were added are left alone.
		/// </summary>
		private void RefreshActiveViewApiCache(AuditConfiguration currentConfig, AuditConfiguration modifiedConfig)
		{
			HashSet<SiteKey> modifiedSiteCollections = GetSiteCollectionKeys(modifiedConfig.MonitoredConfiguration.Farm);
			HashSet<SiteKey> currentSiteCollections = GetSiteCollectionKeys(currentConfig.MonitoredConfiguration.Farm);
			currentSiteCollections.ExceptWith(modifiedSiteCollections);
			if (currentSiteCollections.Any())
			{
				ResetActiveViewApiCache(currentSiteCollections);
			}
		}

		/// <summary>
		/// A null farm gives an empty set, so a missing farm counts as having no site collections.
		/// Each key pairs a site id with its web application id.
		/// </summary>
		private static HashSet<SiteKey> GetSiteCollectionKeys(FarmAuditItem farm)
		{
			if (farm == null)
			{
				return new HashSet<SiteKey>();
			}
			return (from web in farm.WebApps
				from site in web.Sites
				select new SiteKey(site.Id, web.Id)).ToHashSet();
		}

		private void ResetActiveViewApiCache(IEnumerable<SiteKey> siteKeys)
		{
			IEventCacheManager<ViewEvent, CustomSharePointEvent> viewCacheManager = m_cacheManager.GetViewEventCacheManager();
			// One lock covers all the deletions. The finally block unlocks the cache even if a
			// DeleteCache call throws.
			viewCacheManager.Lock();
			try
			{
				siteKeys.ForEach(delegate(SiteKey siteKey)
				{
					m_log.InfoFormat(CultureInfo.InvariantCulture, "Remove ViewApi cache {0}", siteKey.Id);
					viewCacheManager.DeleteCache(siteKey);
				});
			}
			finally
			{
				viewCacheManager.Unlock();
			}
		}

		/// <summary>
		/// Works on a clone of the stored configuration. If the rebuilt farm is null, the clone
		/// keeps its stored farm unchanged and the status changes in
		/// MergeAuditItemsCurrentProperties are not applied.
		/// </summary>
		private AuditConfiguration CreateLocalMonitoredConfig(ICloneable<AuditConfiguration> configuration)
		{
			AuditConfiguration cloneConfiguration = configuration.Clone();
			FarmAuditItem farmConfigurationFromService = GetFarmConfiguration();
			if (farmConfigurationFromService != null)
			{
				cloneConfiguration.MonitoredConfiguration.Farm = MergeAuditItemsCurrentProperties(farmConfigurationFromService, cloneConfiguration.MonitoredConfiguration.Farm);
			}
			return cloneConfiguration;
		}

		private FarmAuditItem GetFarmConfiguration()
		{
			// Copies the common settings and clones the selected items under the lock. The rest of
			// the method reads only these copies.
			var data = m_managedConfiguration.ExecuteWithLock(() => new
			{
				CommonConfiguration = new CommonConfiguration(m_managedConfiguration.CommonConfiguration), 
				AuditItems = m_managedConfiguration.SelectedAuditItems.Items.Select((CustomAuditItem item) => item.Clone()).ToList()
			});
			AuditItemFactory auditItemFactory = CreateAuditItemFactory(data.CommonConfiguration);
			// With content, security and view auditing all off, only the central administration
			// tree is built.
			if (!data.CommonConfiguration.AuditContentEvents && !data.CommonConfiguration.AuditSecurityEvents && !data.CommonConfiguration.ViewConfiguration.Enabled)
			{
				return GetCentralAdminConfiguration(m_serviceProvider, auditItemFactory);
			}
			FarmAuditItem result = null;
			bool auditAllFarm = data.CommonConfiguration.AuditAllFarm;
			bool auditViewAllFarm = data.CommonConfiguration.AuditViewAllFarm;
			// When either whole-farm flag is set, one builder covers the farm and receives both
			// flags.
			if (auditAllFarm || auditViewAllFarm)
			{
				result = GetFarmWithAllContent(m_serviceProvider, auditItemFactory, auditAllFarm, auditViewAllFarm);
			}
			// Without whole-farm content auditing, the tree is built from the selected items. A
			// web application item matches only when its AuditType equals Content exactly. A site
			// collection item matches when its Content bit is set.
			if (!auditAllFarm)
			{
				IEnumerable<string> webApplications = from item in data.AuditItems
					where item.ObjectType == SharePointObjectType.WebApplication && item.AuditType == SharePointAuditType.Content
					select item.Url;
				IEnumerable<string> siteCollections = from item in data.AuditItems
					where item.ObjectType == SharePointObjectType.SiteCollection && (item.AuditType & SharePointAuditType.Content) != 0
					select item.Url;
				FarmAuditItem webappConfiguration = GetWebAppConfiguration(m_serviceProvider, auditItemFactory, webApplications);
				FarmAuditItem siteConfiguration = GetSiteConfiguration(m_serviceProvider, auditItemFactory, siteCollections);
				FarmAuditItem centralConfiguration = GetCentralAdminConfiguration(m_serviceProvider, auditItemFactory);
				// The web application tree, then the site tree, then the central administration
				// tree are merged in turn onto the running result. That result is still null when
				// no whole-farm tree was built.
				result = webappConfiguration.Merge(result, true, null);
				result = siteConfiguration.Merge(result, true, null);
				result = centralConfiguration.Merge(result, true, null);
			}
			// View auditing for selected webs uses its own factory, whose central administration
			// security is None and whose clock is not fixed.
			if (!auditViewAllFarm && data.CommonConfiguration.ViewConfiguration.Enabled)
			{
				AuditItemFactory auditItemFactory2 = CreateAuditItemFactoryForViewApi(data.CommonConfiguration);
				IEnumerable<string> viewApiItems = from item in data.AuditItems
					where item.ObjectType == SharePointObjectType.Web && (item.AuditType & SharePointAuditType.ViewApi) != 0
					select item.Url;
				result = GetWebSiteConfiguration(m_serviceProvider, auditItemFactory2, viewApiItems).Merge(result, true, null);
			}
			return result;
		}

		/// <summary>
		/// Each Get...Configuration method opens its own data service wrapper and disposes it after
		/// Build, so every tree gets a fresh connection. Each one also recomputes the exclusion set
		/// under the lock.
		/// </summary>
		private FarmAuditItem GetFarmWithAllContent(ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> serviceProvider, IAuditItemFactory auditItemFactory, bool isAuditContent, bool isAuditView)
		{
			using (CustomResourceWrapper<ISharePointDataService> dataService = serviceProvider.Create())
			{
				return new AuditItemTreeFarmBuilder(dataService.Get(), auditItemFactory, GetAuditingExceptionsForBuilder(), m_logger, isAuditContent, isAuditView, m_cToken).Build();
			}
		}

		private FarmAuditItem GetWebAppConfiguration(ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> serviceProvider, IAuditItemFactory auditItemFactory, IEnumerable<string> webApplications)
		{
			using (CustomResourceWrapper<ISharePointDataService> dataService = serviceProvider.Create())
			{
				return new AuditItemTreeWebAppBuilder(dataService.Get(), auditItemFactory, webApplications, GetAuditingExceptionsForBuilder(), m_logger, m_cToken).Build();
			}
		}

		private FarmAuditItem GetSiteConfiguration(ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> serviceProvider, IAuditItemFactory auditItemFactory, IEnumerable<string> siteCollection)
		{
			using (CustomResourceWrapper<ISharePointDataService> dataService = serviceProvider.Create())
			{
				return new AuditItemTreeSiteBuilder(dataService.Get(), auditItemFactory, siteCollection, GetAuditingExceptionsForBuilder(), m_logger, m_cToken).Build();
			}
		}

		private FarmAuditItem GetWebSiteConfiguration(ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> serviceProvider, IAuditItemFactory auditItemFactory, IEnumerable<string> siteCollection)
		{
			using (CustomResourceWrapper<ISharePointDataService> dataService = serviceProvider.Create())
			{
				return new AuditItemTreeWebSiteBuilder(dataService.Get(), auditItemFactory, siteCollection, GetAuditingExceptionsForBuilder(), m_logger, m_cToken).Build();
			}
		}

		private FarmAuditItem GetCentralAdminConfiguration(ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> serviceProvider, IAuditItemFactory auditItemFactory)
		{
			using (CustomResourceWrapper<ISharePointDataService> dataService = serviceProvider.Create())
			{
				// The central administration builder takes no exclusion set, so exclusions never
				// apply to it.
				return new AuditItemTreeCentralAdminBuilder(dataService.Get(), auditItemFactory, m_logger, m_cToken).Build();
			}
		}

		/// <summary>
		/// When a stored farm exists, every stored item that is not Monitored is marked Updating
		/// first. The rebuilt tree is then merged onto it with respectStatus false, using
		/// CustomPropertyMerger. With no stored farm, the rebuilt tree is cloned. When both are
		/// null, the result is null.
		/// </summary>
		private static FarmAuditItem MergeAuditItemsCurrentProperties(FarmAuditItem service, FarmAuditItem xml)
		{
			FarmAuditItem result = null;
			if (xml != null)
			{
				// This changes the stored tree in place. That tree is the clone made in
				// CreateLocalMonitoredConfig, not the shared configuration.
				AuditConfigurationHelper.UpdateAuditItems(xml, delegate(SharePointAuditItem item)
				{
					if (item.Status.State != AuditItemState.Monitored)
					{
						item.Status.State = AuditItemState.Updating;
					}
				});
				result = service.Merge(xml, respectStatus: false, new CustomPropertyMerger());
			}
			else if (service != null)
			{
				result = service.Clone();
			}
			return result;
		}

		/// <summary>
		/// New items start in the Turning state. DateTime.Now is captured once when the factory is
		/// made, and that value is handed to the factory's time provider.
		/// </summary>
		private static AuditItemFactory CreateAuditItemFactory(CommonConfiguration common)
		{
			AuditItemFactory auditItemFactory = new AuditItemFactory(AuditItemState.Turning, common.DefaultSiteCollectionLogRetention, new FixedDateTimeProvider(DateTime.Now));
			if (common.AuditContentEvents || common.AuditSecurityEvents)
			{
				// Content auditing gives the default site operations. Security-only auditing
				// starts from an empty model. Example: content off and security on gives an empty
				// model with SecurityOperations.All.
				SiteOperationsModel siteDefaultOperations = (common.AuditContentEvents ? AuditItemDefaultOperations.GetDefaultSiteOperations() : new SiteOperationsModel());
				siteDefaultOperations.SecurityOperations = ((common.AuditSecurityEvents ? SecurityOperations.All : SecurityOperations.None));
				auditItemFactory.SiteDefaultOperations.Assign(siteDefaultOperations);
			}
			if (common.ViewConfiguration.Enabled)
			{
				WebOperationsModel value = CreateWebDefaultOperations(common);
				auditItemFactory.WebDefaultOperations.Assign(value);
			}
			// In this factory, central administration security is always All. The view factory
			// uses None.
			auditItemFactory.SiteCentralAdministrationSecurity = SecurityOperations.All;
			return auditItemFactory;
		}

		private static AuditItemFactory CreateAuditItemFactoryForViewApi(CommonConfiguration common)
		{
			// Unlike CreateAuditItemFactory, this factory gets a DateTimeProvider instead of a
			// time captured at creation. Site operations are left as the factory sets them.
			AuditItemFactory auditItemFactory = new AuditItemFactory(AuditItemState.Turning, common.DefaultSiteCollectionLogRetention, new DateTimeProvider());
			if (common.ViewConfiguration.Enabled)
			{
				WebOperationsModel value = CreateWebDefaultOperations(common);
				auditItemFactory.WebDefaultOperations.Assign(value);
			}
			auditItemFactory.SiteCentralAdministrationSecurity = SecurityOperations.None;
			return auditItemFactory;
		}

		/// <summary>
		/// Web defaults always audit views with the CheckedOutFileOpen filter and never audit
		/// security. SubwebView is added when child web sites are audited.
		/// </summary>
		private static WebOperationsModel CreateWebDefaultOperations(CommonConfiguration common)
		{
			WebOperationsModel webDefaultOperations = AuditItemDefaultOperations.GetDefaultWebOperations();
			webDefaultOperations.SecurityOperations = SecurityOperations.None;
			WebLevelViewWebOperationFilters operationFilter = WebLevelViewWebOperationFilters.CheckedOutFileOpen;
			if (common.ViewConfiguration.AuditChildWebSites)
			{
				operationFilter |= WebLevelViewWebOperationFilters.SubwebView;
			}
			webDefaultOperations.AuditView = new AuditOperationModel<bool, WebLevelViewWebOperationFilters>
			{
				Operation = true,
				OperationFilter = operationFilter
			};
			return webDefaultOperations;
		}

		private void SetNewConfigurationToSPA(AuditConfiguration localMonitoredConfig)
		{
			// The wrapper comes from ConfigurationServiceCreationPolicy, and disposing it after
			// the call releases the service.
			using (CustomResourceWrapper<IConfigurationService> configurationService = m_configurationServiceCreationPolicy.Create())
			{
				configurationService.Get().SetAuditConfiguration(localMonitoredConfig, ForceUpdateConfiguration);
			}
		}

		/// <summary>
		/// A null farm counts as having no errors.
		/// </summary>
		private static bool IsAutoAuditErrorExist(MonitoredConfiguration configuration)
		{
			if (configuration.Farm != null)
			{
				return configuration.Farm.IsContainsError();
			}
			return false;
		}

		/// <summary>
		/// Turning, Removing and Updating are the states treated as in progress. A null farm gives
		/// false.
		/// </summary>
		private static bool IsItemsInProgressExist(MonitoredConfiguration configuration)
		{
			if (configuration.Farm != null)
			{
				return configuration.Farm.FindChildIf((SharePointAuditItem item) => item.Status.State == AuditItemState.Turning || item.Status.State == AuditItemState.Removing || item.Status.State == AuditItemState.Updating).Any();
			}
			return false;
		}

		/// <summary>
		/// True when any item is Monitored. A null farm gives false.
		/// </summary>
		private static bool IsMonitoredSiteExist(MonitoredConfiguration configuration)
		{
			if (configuration.Farm != null)
			{
				return configuration.Farm.FindChildIf((SharePointAuditItem item) => item.Status.State == AuditItemState.Monitored).Any();
			}
			return false;
		}

		/// <summary>
		/// Converts the local farm tree to the SharePoint model and compares it with what the farm
		/// configuration service returns. True means they differ. The service connection is
		/// disposed before the method returns.
		/// </summary>
		private static bool IsNeedImportFromFarm(AuditConfiguration configuration, ISharePointServiceProvider provider)
		{
			bool result = false;
			m_log.Trace("Compare configuration xml with farm repository");
			using (CustomResourceWrapper<SharePointConfigurationService> configurationService = provider.GetConfigurationService())
			{
				result = !IsAuditConfigurationModelsRepresentSameData(ConfigurationService.ConvertConfiguration(configuration.MonitoredConfiguration.Farm), configurationService.Get().GetAuditConfiguration());
			}
			return result;
		}

		private static bool IsAuditConfigurationEqual(AuditConfiguration config1, AuditConfiguration config2)
		{
			m_log.Trace("Compare two AuditConfiguration models");
			bool areEqual = AuditConfigurationComparer.IsEquals(config1, config2);
			m_log.Trace(areEqual ? "AuditConfigurations are same" : "AuditConfigurations are different");
			return areEqual;
		}

		/// <summary>
		/// Candidates are local sites in the Pending or Turning state that are not empty. With
		/// automatic audit off, each site is paired with itself, so only the live SharePoint checks
		/// can fail. With it on, only sites also audited in the stored configuration are checked.
		/// Every pair is checked with no early exit, so every mismatch gets logged.
		/// </summary>
		private bool IsMonitoredConfigurationEqual(MonitoredConfiguration configuration, MonitoredConfiguration xmlConfiguration, bool isAutoAuditEnabled, ISharePointServiceProvider provider, int defaultLogTimmingRetention)
		{
			bool allDataEqual = true;
			IEnumerable<KeyValuePair<SiteKey, SiteAuditItem>> siteCollections = configuration.Farm.ToList().Sites.Where((KeyValuePair<SiteKey, SiteAuditItem> pair) => (pair.Value.Status.State == AuditItemState.Pending || pair.Value.Status.State == AuditItemState.Turning) && !pair.Value.IsEmpty);
			// Shared by reference across the site checks, so the log-trim event is written at most
			// once per call.
			bool alreadyShowedLoggerTimmingMessage = false;

			Action<KeyValuePair<SiteKey, ChangeItem<SiteAuditItem>>> checkSite = delegate(KeyValuePair<SiteKey, ChangeItem<SiteAuditItem>> pair)
			{
				m_cToken.ThrowIfCancellationRequested();
				if (!IsMonitoredSiteConfigurationEqual(pair.Key, pair.Value, isAutoAuditEnabled, provider, defaultLogTimmingRetention, ref alreadyShowedLoggerTimmingMessage))
				{
					allDataEqual = false;
				}
			};
			IEnumerable<KeyValuePair<SiteKey, ChangeItem<SiteAuditItem>>> items = !isAutoAuditEnabled ? siteCollections.ToDictionary((KeyValuePair<SiteKey, SiteAuditItem> add) => add.Key, (KeyValuePair<SiteKey, SiteAuditItem> add) => new ChangeItem<SiteAuditItem>
			{
				OldValue = add.Value,
				NewValue = add.Value
			}) : GetJoinedSiteCollectionItems(siteCollections, xmlConfiguration);
			items.ForEach(checkSite);
			return allDataEqual;
		}

		/// <summary>
		/// An inner join on SiteKey. Example: new sites {A, B} and stored audited sites {B, C} give
		/// one pair, for B, with the stored item as OldValue. New sites missing from the stored set
		/// are dropped.
		/// </summary>
		private static IEnumerable<KeyValuePair<SiteKey, ChangeItem<SiteAuditItem>>> GetJoinedSiteCollectionItems(IEnumerable<KeyValuePair<SiteKey, SiteAuditItem>> newItems, MonitoredConfiguration oldItems)
		{
			IDictionary<SiteKey, SiteAuditItem> monitoredSiteCollections = oldItems.Farm == null ? new Dictionary<SiteKey, SiteAuditItem>() : oldItems.Farm.ToList().Sites.Where((KeyValuePair<SiteKey, SiteAuditItem> p) => p.Value.IsAudited()).ToDictionary((KeyValuePair<SiteKey, SiteAuditItem> pair) => pair.Key, (KeyValuePair<SiteKey, SiteAuditItem> pair) => pair.Value);
			IDictionary<SiteKey, ChangeItem<SiteAuditItem>> result = new Dictionary<SiteKey, ChangeItem<SiteAuditItem>>();
			foreach (KeyValuePair<SiteKey, SiteAuditItem> newItem in newItems)
			{
				SiteAuditItem someItem = monitoredSiteCollections.TryGetValue(newItem.Key, null);
				if (someItem != null)
				{
					result.Add(newItem.Key, new ChangeItem<SiteAuditItem>
					{
						OldValue = someItem,
						NewValue = newItem.Value
					});
				}
			}
			return result;
		}

		/// <summary>
		/// Equality here means byte-for-byte equal data contract JSON, compared with the ordinal
		/// string.Equals. The method logs both documents when they differ.
		/// </summary>
		private static bool IsAuditConfigurationModelsRepresentSameData(SharePointAuditConfiguration config1, SharePointAuditConfiguration config2)
		{
			DataContractHelper<SharePointAuditConfiguration> serializer = new DataContractHelper<SharePointAuditConfiguration>(Encoding.UTF8);
			string customConfigJson = serializer.SerializeToJson(config1);
			string xmlConfigJson = serializer.SerializeToJson(config2);
			bool customConfigEqual = string.Equals(customConfigJson, xmlConfigJson);
			if (customConfigEqual)
			{
				m_log.TraceFormat(CultureInfo.InvariantCulture, "Equal configuration {0}", xmlConfigJson);
			}
			else
			{
				m_log.TraceFormat(CultureInfo.InvariantCulture, "Changes in Configuration:\n Farm configuration: {0}\n Xml configuration: {1}\n", customConfigJson, xmlConfigJson);
			}
			return customConfigEqual;
		}

		/// <summary>
		/// Reads the live site collection settings from SharePoint and runs up to three checks:
		/// retention, security and view. All checks run, so every mismatch is logged. The four
		/// listed fault types are logged, recorded as an event and return false. Any other
		/// exception propagates to the caller.
		/// </summary>
		private bool IsMonitoredSiteConfigurationEqual(SiteKey siteKey, ChangeItem<SiteAuditItem> siteConfigurationPair, bool isAutoAuditEnabled, ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> provider, int defaultLogTimmingRetention, ref bool alreadyLogged)
		{
			Exception exception = null;
			SiteCollectionConfiguration pocoSiteConfiguration = null;
			bool result = true;
			m_log.DebugFormat(CultureInfo.InvariantCulture, "Compare SiteCollection {0}", siteKey.Id);
			using (CustomResourceWrapper<ISharePointDataService> resource = provider.Create())
			{
				try
				{
					pocoSiteConfiguration = resource.Get().GetSiteConfiguration(siteKey);
					// The security check runs only when both the old and the new item audit
					// security.
					bool isSecurityEnabled = siteConfigurationPair.NewValue.Security != SecurityOperations.None && siteConfigurationPair.OldValue.Security != SecurityOperations.None;
					// The view check runs only when both the old and the new item have at least
					// one web with view auditing on.
					bool isViewApiEnabled = siteConfigurationPair.NewValue.Webs.Any((WebAuditItem webItem) => webItem.AuditView.Operation) && siteConfigurationPair.OldValue.Webs.Any((WebAuditItem oldWebItem) => oldWebItem.AuditView.Operation);
					// Empty sites skip the retention check. The log-trim event is written once per
					// synchronization, while every failing site returns false.
					if (!siteConfigurationPair.NewValue.IsEmpty && !IsAutoAuditEnabled(siteConfigurationPair.NewValue, pocoSiteConfiguration))
					{
						if (!alreadyLogged)
						{
							m_logger.LogEvent(EventsHelper.InvalidSharePointLogTrimPeriodEvent(defaultLogTimmingRetention));
							alreadyLogged = true;
						}
						result = false;
					}
					if (isSecurityEnabled && !IsSecurityEventsAuditEnabled(siteConfigurationPair.NewValue, pocoSiteConfiguration, isAutoAuditEnabled))
					{
						result = false;
					}
					// The live view-audit flag is expected to be true.
					if (isViewApiEnabled && !IsViewEventsAuditEnabled(siteConfigurationPair.NewValue.Id, true, pocoSiteConfiguration, isAutoAuditEnabled))
					{
						result = false;
					}
				}
				catch (FaultException<ServerRuntimeException> ex10)
				{
					exception = ex10;
				}
				catch (FaultException<FarmNotFoundException> ex12)
				{
					exception = ex12;
				}
				catch (FaultException<WebApplicationNotFoundException> ex14)
				{
					exception = ex14;
				}
				catch (FaultException<SiteNotFoundException> ex16)
				{
					exception = ex16;
				}
				if (exception != null)
				{
					m_log.Error(string.Format(CultureInfo.InvariantCulture, "Cannot get monitored SharePointSites configuration. Site id is {0}.\nWait for audit service updates.", siteKey.Id), exception);
					m_logger.LogEvent(EventsHelper.CannotGetSharePointSiteConfigurationError(siteKey, exception.Message));
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Compares the converted security operations with the live ones. The automatic-audit flag
		/// only changes the warning text.
		/// </summary>
		private bool IsSecurityEventsAuditEnabled(SharePointAuditItem piocoSiteCollection, SiteCollectionConfiguration pocoSiteConfiguration, bool isAutoAuditEnabled)
		{
			string warnMessage = null;
			SharePointSecurityOperations securityOperations = AuditOperationConverter.ConvertOperation(piocoSiteCollection.Security);
			bool isEquals = pocoSiteConfiguration.SecurityOperations == securityOperations;
			if (!isEquals)
			{
				warnMessage = string.Format(CultureInfo.InvariantCulture, "Site: {0}. Difference in Security!!! NewValue:{1}", piocoSiteCollection.Id, securityOperations);
				if (!isAutoAuditEnabled)
				{
					warnMessage += ". Database configuration force update";
				}
				m_log.Warn(warnMessage);
				m_logger.LogEvent(EventsHelper.InvalidSiteCollectionSecurityConfigurationEvent(piocoSiteCollection.Id));
			}
			return isEquals;
		}

		/// <summary>
		/// The same check for the live AuditView flag. On a mismatch it logs a warning and writes
		/// an event.
		/// </summary>
		private bool IsViewEventsAuditEnabled(Guid pocoSiteCollectionId, bool auditView, SiteCollectionConfiguration pocoSiteConfiguration, bool isAutoAuditEnabled)
		{
			string warnMessage = null;
			bool isEquals = pocoSiteConfiguration.AuditView == auditView;
			if (!isEquals)
			{
				warnMessage = string.Format(CultureInfo.InvariantCulture, "Site: {0}. Difference in View!!! NewValue:{1}", pocoSiteCollectionId, auditView);
				if (!isAutoAuditEnabled)
				{
					warnMessage += ". Database configuration force update";
				}
				m_log.Warn(warnMessage);
				m_logger.LogEvent(EventsHelper.InvalidSiteCollectionAuditViewConfigurationEvent(pocoSiteCollectionId));
			}
			return isEquals;
		}

		/// <summary>
		/// Checks the live audit log retention. It fails when the value is unset, below the
		/// configured value, or zero or less. Example: configured 60, live 90 passes, live 30
		/// fails, live 0 fails.
		/// </summary>
		private static bool IsAutoAuditEnabled(SiteAuditItem siteCollection, SiteCollectionConfiguration serviceConfiguration)
		{
			bool isAutoAuditEnabled = true;
			if (!serviceConfiguration.AuditLogTrimmingRetention.HasValue)
			{
				Guid someId = siteCollection.Id;
				m_log.WarnFormat(CultureInfo.InvariantCulture, "Site {0}. Audit Log retention option for the site collection has not been set yet. Force update configuration. Audit Log retention option must have value.", someId.ToString(), siteCollection.AuditLogTrimmingRetention);
				isAutoAuditEnabled = false;
			}
			else if (!(serviceConfiguration.AuditLogTrimmingRetention.Value >= siteCollection.AuditLogTrimmingRetention) || serviceConfiguration.AuditLogTrimmingRetention.Value <= 0)
			{
				Guid someId = siteCollection.Id;
				m_log.WarnFormat(CultureInfo.InvariantCulture, "Site {0}. Difference in Audit Log retention option for the site collection. ServiceValue:{1}. NewValue:{2}. Audit Log retention option from service must be more than Audit Log retention option from new configuration. Force update configuration.", someId.ToString(), serviceConfiguration.AuditLogTrimmingRetention, siteCollection.AuditLogTrimmingRetention);
				isAutoAuditEnabled = false;
			}
			return isAutoAuditEnabled;
		}

		/// <summary>
		/// Builds the exclusion set passed to the tree builders. Site collection URLs get Content
		/// and/or ViewApi flags, web applications get Content, and wildcard view omits also become
		/// Web items with ViewApi. Example: a SkipAll rule with WhoOmit "*" for URL U gives a site
		/// collection U with Content and ViewApi, plus a Web U with ViewApi.
		/// </summary>
		private HashSet<CustomAuditItem> GetAuditingExceptionsForBuilder()
		{
			var data = m_managedConfiguration.ExecuteWithLock(() => new
			{
				ExcludedWebApplications = m_managedConfiguration.ExcludedWebApplications.Clone(CreateStrategy.CreateNoCopy),
				ExcludedSiteCollections = m_managedConfiguration.ExcludedSiteCollections.Clone(CreateStrategy.CreateNoCopy),
				ExcludedViewSiteCollections = m_managedConfiguration.ExcludedViewSiteCollections.Clone(CreateStrategy.CreateNoCopy),
				ExcludedUIOmits = m_managedConfiguration.ExcludedUIOmits.Clone(CreateStrategy.CreateNoCopy)
			});
			// ToDictionary throws on a repeated key, so this relies on the excluded site
			// collection URLs being distinct.
			Dictionary<string, SharePointAuditType> result = data.ExcludedSiteCollections.ToDictionary((string s) => s, (string s) => SharePointAuditType.Content);
			// Only rules that apply to everyone ("*") count here. Distinct and the ContainsKey
			// filter keep URLs that are already present from being added twice.
			Dictionary<string, SharePointAuditType> items = (from rule in data.ExcludedUIOmits
				where (rule.Action == OmitAction.LogicalOr || rule.Action == OmitAction.SkipAll) && rule.WhoOmit == "*" && !result.ContainsKey(rule.UrlOmit)
				select rule.UrlOmit).Distinct().ToDictionary((string s) => s, (string s) => SharePointAuditType.Content);
			HashSet<string> excludedSiteCollectionsFromViewEvents = (from rule in data.ExcludedUIOmits
				where (rule.Action == OmitAction.SkipNext || rule.Action == OmitAction.SkipAll) && rule.WhoOmit == "*"
				select rule.UrlOmit).ToHashSet();
			result.AddRange(items);
			// Adds the ViewApi flag to an existing entry or creates a ViewApi-only entry. Example:
			// Content becomes Content with ViewApi.
			foreach (string rule2 in data.ExcludedViewSiteCollections)
			{
				if (result.ContainsKey(rule2))
				{
					result[rule2] |= SharePointAuditType.ViewApi;
				}
				else
				{
					result.Add(rule2, SharePointAuditType.ViewApi);
				}
			}
			foreach (string rule3 in excludedSiteCollectionsFromViewEvents)
			{
				if (result.ContainsKey(rule3))
				{
					result[rule3] |= SharePointAuditType.ViewApi;
				}
				else
				{
					result.Add(rule3, SharePointAuditType.ViewApi);
				}
			}
			HashSet<CustomAuditItem> result2 = result.Select((KeyValuePair<string, SharePointAuditType> pair) => new CustomAuditItem
			{
				ObjectType = SharePointObjectType.SiteCollection,
				Url = pair.Key,
				AuditType = pair.Value
			}).ToHashSet();
			result2.AddRange(from s in data.ExcludedWebApplications
				select new CustomAuditItem
				{
					ObjectType = SharePointObjectType.WebApplication,
					Url = s,
					AuditType = SharePointAuditType.Content
				});
			result2.AddRange(from s in excludedSiteCollectionsFromViewEvents
				select new CustomAuditItem
				{
					ObjectType = SharePointObjectType.Web,
					Url = s,
					AuditType = SharePointAuditType.ViewApi
				});
			// The listing is only built when info logging is on and there is something to report.
			if (m_log.IsInfoEnabled && result2.Any())
			{
				m_log.InfoFormat("Excluded {0} objects from auditing", result2.Count);
				foreach (CustomAuditItem excludedItem in result2)
				{
					m_log.InfoFormat("Exclude: {0}/{1}, {2}", excludedItem.Url, excludedItem.AuditType, excludedItem.ObjectType);
				}
			}
			return result2;
		}

		/// <summary>
		/// Called through ExecuteWithLock, so the clone is taken while the lock is held.
		/// </summary>
		private AuditConfiguration GetCurrentConfiguration()
		{
			return m_managedConfiguration.AuditConfiguration.Clone();
		}

		/// <summary>
		/// Turns the SharePoint configuration-service policy into a policy for the local
		/// IConfigurationService. Each Create opens a new SharePoint service and wraps it together
		/// with the managed configuration and the logger.
		/// </summary>
		private sealed class ConfigurationServiceCreationPolicy : ICreationPolicy<CustomResourceWrapper<IConfigurationService>>
		{
			private readonly ICreationPolicy<CustomResourceWrapper<SharePointConfigurationService>> m_sharePointConfigurationServiceCreationPolicy;

			private readonly IManagedObjectConfiguration m_managedConfiguration;

			private readonly IDataSetWriter<LogEventInfo> m_logger;

			public ConfigurationServiceCreationPolicy(ICreationPolicy<CustomResourceWrapper<SharePointConfigurationService>> sharePointConfigurationServiceCreationPolicy, IManagedObjectConfiguration managedConfiguration, IDataSetWriter<LogEventInfo> logger)
			{
				m_managedConfiguration = managedConfiguration;
				m_sharePointConfigurationServiceCreationPolicy = sharePointConfigurationServiceCreationPolicy;
				m_logger = logger;
			}

			public CustomResourceWrapper<IConfigurationService> Create()
			{
				CustomResourceWrapper<SharePointConfigurationService> sharePointConfigurationService = m_sharePointConfigurationServiceCreationPolicy.Create();
				// The returned wrapper releases the service through WcfServiceUtils.DisposeService
				// when disposed.
				return WrappersHelper.CreateResourceWrapper<IConfigurationService>(new ConfigurationService(sharePointConfigurationService, m_managedConfiguration, m_logger), WcfServiceUtils.DisposeService<IConfigurationService>);
			}
		}
	}
}
