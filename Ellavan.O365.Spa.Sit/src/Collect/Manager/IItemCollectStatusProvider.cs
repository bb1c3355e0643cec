/*
 * Tracks the collect status of each host item by key, with single-item get, set and clear calls
 * and a map of all tracked statuses.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.O365.Spa.Sit.Collect.Manager {
	internal interface IItemCollectStatusProvider {
		ItemCollectStatus GetStatus( HostItemKey itemKey );
		void SetStatus( HostItemKey itemKey, ItemCollectStatus status );
		void ClearStatus( HostItemKey itemKey );
		IDictionary<HostItemKey, ItemCollectStatus> GetItemsStatusMap();
	}
}
