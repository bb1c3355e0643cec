/*
 * Contract for the manager that drives collection of host items. Configuration updates feed it,
 * and the collect and stop calls start and end the Sit, AIC and statistics runs. Two events report
 * each item that finishes, one for Sit and one for AIC.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Collect.Configuration;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.Collect;
using Ellavan.Spa.Common.Sit.Config;

namespace Ellavan.O365.Spa.Sit.Collect.Manager {
	internal interface IContainerCollectManager {
		event EventHandler<HostItemSnapshotEventArgs> CollectFinishedOnItem;
		event EventHandler<HostItemSnapshotEventArgs> CollectAicFinishedOnItem;
		void UpdateCommonConfiguration( CommonConfiguration commonConfiguration );
		/// <summary>
		/// The three flags choose which cleanup settings are refreshed together with the per-item
		/// configuration map keyed by HostItemKey.
		/// </summary>
		void UpdateConfiguration( bool updateCleanup, bool updateCleanupAic, bool updateUsageStatisticsCleanup, IDictionary<HostItemKey, ItemConfiguration> itemConfigurationMap );
		void CollectItem( HostItemKey itemKey );
		void CollectItems();
		void CollectAicItems();
		void CollectStatistics();
		void CollectFailedItems();
		void StopCollect();
		void StopCollectAic();
		void StopCollectStatistics();
	}
}
