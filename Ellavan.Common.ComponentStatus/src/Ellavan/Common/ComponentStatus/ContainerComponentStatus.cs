/*
 * Holds one component's container-level status and its per-scope statuses. The container status
 * starts null and the scope list starts empty, so readers can add to it without creating it first.
 */
using System.Collections.Generic;

namespace Ellavan.Common.ComponentStatus
{
	public class ContainerComponentStatus
	{
		public string ComponentId
		{
			get => this._componentId;
			set => this._componentId = value;
		}

		public ItemStatus ContainerStatus
		{
			get => this._containerStatus;
			set => this._containerStatus = value;
		}

		public List<ItemStatus> ScopeStatuses
		{
			get => this._scopeStatuses;
			set => this._scopeStatuses = value;
		}

		private string _componentId;
		private ItemStatus _containerStatus = null;
		private List<ItemStatus> _scopeStatuses = new List<ItemStatus>();
	}
}
