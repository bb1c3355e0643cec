using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;
using CancellationTokenSource = System.Threading.CancellationTokenSource;

namespace Ellavan.Spa.Sit.CollectUsageStatistics
{
	public class StatisticsCollector : IStatisticsCollector
	{
		private static readonly ILog _logger = LogManager.GetCurrentClassLogger();

		private CollectStatisticsState _collectState;
		private SPAUsageStatistics _collectedStatistics;
		private CancellationTokenSource _cancellationTokenSource;
		private ISharePointServiceProvider _sharePointProvider;
		private readonly IManagedObjectConfiguration _managedObjectConfiguration;
		private readonly Guid _itemIdForStatistics;
		/// <summary>
		/// Up to 60 attempts one minute apart, so roughly an hour of retrying before giving up.
		/// </summary>
		private static readonly int FetchRetryTimeoutsCount = 60;
		private static readonly TimeSpan SleepTimeIfError = TimeSpan.FromMinutes(1);

		public CollectStatisticsState CollectState => _collectState;
		
		public StatisticsCollector(IManagedObjectConfiguration config, Guid itemId)
		{
			_managedObjectConfiguration = Throw.IfNullElseReturn(config, "managedObjectConfiguration is null");
			_itemIdForStatistics = Throw.IfNullElseReturn(itemId, "itemId is null");
			SetCollectState(CollectStatisticsState.NotStarted);
		}

		private void SetCollectState(CollectStatisticsState collectState)
		{
			_collectState = collectState;
		}

		public void StartCollect()
		{
			_logger.Info($"Start collecting statistics for '{_itemIdForStatistics}'.");
			// Only a run still in progress blocks a restart; a finished or canceled run may be
			// started again.
			if (CollectState == CollectStatisticsState.InProcess)
			{
				_logger.Info("Can't start collecting statistics because statistics in process.");
				return;
			}
			try
			{
				// A fresh token source for each run, so a cancellation of an earlier run does not
				// carry over.
				_cancellationTokenSource = new CancellationTokenSource();
				new System.Threading.Thread(GetSPAasync).Start();
			}
			catch (OperationCanceledException)
			{
				SetCollectState(CollectStatisticsState.Cancelled);
				_collectedStatistics = null;
				_logger.Info("Collecting statistics was canceled.");
			}
			catch (Exception ex)
			{
				SetCollectState(CollectStatisticsState.Failed);
				_collectedStatistics = null;
				_logger.ErrorFormat("Error has occurred during statistics collection.", ex);
			}
		}

		public SPAUsageStatistics GetCollectedStatistics()
		{
			return _collectedStatistics;
		}

		public void CancelCollect()
		{
			// Requires a prior StartCollect call, because the token source is created there.
			_cancellationTokenSource.Cancel();
		}

		public bool IsCollectFinished()
		{
			return CollectState == CollectStatisticsState.Finished;
		}

		private void GetSPA()
		{
			SetCollectState(CollectStatisticsState.InProcess);
			// Configuration is reloaded on every attempt, so each retry works from current
			// settings.
			_managedObjectConfiguration.UpdateConfiguration();

			_sharePointProvider = ServiceHelper.GetSharePointServiceProvider(_managedObjectConfiguration);
			var excludeItems = StatisticsConfigurationHelper.GetExcludeItems(_managedObjectConfiguration, _logger);

			using (var sharepointProviderWrapper = _sharePointProvider.GetDataService())
			{
				var dataService = sharepointProviderWrapper?.Get();
				var sitesStatistics = GetSitesStatistics(dataService, excludeItems);

				_collectedStatistics = new SPAUsageStatistics
				{
					ItemId = _itemIdForStatistics.ToString(),
					StorageUsage = sitesStatistics.StorageUsageMb,
					SiteCollectionsCount = sitesStatistics.SitesCount,
					SharePointVersion = GetBuildVersion(dataService)?.ToString()
				};
				_logger.Info($"'{_itemIdForStatistics}' statistics collected successfully. {_collectedStatistics}");

				SetCollectState(CollectStatisticsState.Finished);
			}
		}
	
		private SitesStatistics GetSitesStatistics(ISharePointDataService sharePointDataService, HashSet<CustomAuditItem> excludeItems)
		{
			// With content, security and view auditing all off nothing is audited, so zero sites
			// and zero storage are reported without querying the farm.
			if (!_managedObjectConfiguration.CommonConfiguration.AuditContentEvents &&
			    !_managedObjectConfiguration.CommonConfiguration.AuditSecurityEvents &&
			    !_managedObjectConfiguration.CommonConfiguration.ViewConfiguration.Enabled)
			{
				return new SitesStatistics(0,0);
			}
			
			// Items are cloned under the configuration lock so that later reads do not race with
			// configuration updates.
			var selectedAuditItems = _managedObjectConfiguration.ExecuteWithLock(() => new { AuditItems = _managedObjectConfiguration.SelectedAuditItems.Items.Select(x => x.Clone()).ToList() });

			var storeForAuditedItemsSerializer = new AuditedItemFactoryProvider().Get(_managedObjectConfiguration.CommonConfiguration);
			var sitesCollector = new StatisticsAuditedItemsCollector(
				sharePointDataService,
				_managedObjectConfiguration.CommonConfiguration.AuditAllFarm,
				_managedObjectConfiguration.CommonConfiguration.AuditViewAllFarm,
				StatisticsConfigurationHelper.GetIncludeSites(selectedAuditItems.AuditItems),
				StatisticsConfigurationHelper.GetIncludeWebApps(selectedAuditItems.AuditItems),
				excludeItems,
				storeForAuditedItemsSerializer,
				_logger,
				_cancellationTokenSource.Token);
			var sites = sitesCollector.GetAuditedSites();

			var statisticsCalculator = new SitesStatisticsDataProcessor(_cancellationTokenSource.Token, _logger);
			return statisticsCalculator.GetSitesStatistics(sites, storeForAuditedItemsSerializer.SiteStatisticsSiteAuditItems);
		}
		
		/// <summary>
		/// A failure to read the version is logged and leaves it null instead of failing the whole
		/// collection.
		/// </summary>
		private Version GetBuildVersion(ISharePointDataService serviceProvider)
		{
			try
			{
				return serviceProvider.GetSharePointBuildVersion();
			}
			catch (Exception ex)
			{
				_logger.ErrorFormat("Error has occurred during build version collection", ex);
				return null;
			}
		}

		private void GetSPAasync()
		{
			// Runs on its own thread, so every exception, including cancellation, is logged here
			// instead of escaping the thread.
			try
			{
				GetSPAWithRetries();
			}
			catch (Exception ex)
			{
				SetCollectState(ex is OperationCanceledException ? CollectStatisticsState.Cancelled : CollectStatisticsState.Failed);
				_logger.Error(ex);
			}
		}

		private void GetSPAWithRetries()
		{
			var attempt = 0;
			while (true)
			{
				try
				{
					GetSPA();
					break;
				}
				catch (Exception ex)
				{
					attempt++;
					// Only the first and the final failure are logged in full, so the log does not
					// repeat the error on every one of up to 60 attempts.
					if (attempt == 1)
					{
						_logger.Error($"Failed to collect statistics for '{_itemIdForStatistics}'. {ex}");
					}

					if (attempt >= FetchRetryTimeoutsCount)
					{
						_logger.Error($"Failed to collect statistics for '{_itemIdForStatistics}'. {ex}");
						SetCollectState(CollectStatisticsState.Failed);
						break;
					}

					_logger.Info($"Collecting statistics for '{_itemIdForStatistics}' will be retried.");
				}

				// Waits one minute between attempts but wakes at once on cancellation. The next
				// line then throws, which ends the loop, and the exception is logged by
				// GetSPAasync.
				System.Threading.WaitHandle.WaitAny(new System.Threading.WaitHandle[] { _cancellationTokenSource.Token.WaitHandle }, SleepTimeIfError);
				_cancellationTokenSource.Token.ThrowIfCancellationRequested();
			}
		}
	}
}
