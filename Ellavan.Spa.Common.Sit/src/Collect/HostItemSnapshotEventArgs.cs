/*
 * Event data carrying a host item key and a list of snapshot strings; the list is stored and
 * returned as the same instance, so handlers share it with the raiser.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.Spa.Common.Sit.Collect
{
	internal class HostItemSnapshotEventArgs : EventArgs
	{
		private readonly HostItemKey instanceKey;
		private readonly List<string> snapshots;

		public HostItemSnapshotEventArgs ( HostItemKey instanceKey, List<string> snapshots )
		{
			this.instanceKey = instanceKey;
			this.snapshots = snapshots;
		}

		public HostItemKey InstanceKey => this.instanceKey;

		public List<string> Snapshots => this.snapshots;
	}
}
