/*
 * Runs a synchronization and exposes, as sets of HostItemKey, the items it validated, added and
 * removed.
 */
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Core.Tasks
{
	public interface IHostConfigurationSynchronizer
	{
		void Synchronize();
        HashSet<Ellavan.Spa.Common.Core.Configurations.HostItemKey> ValidatedItems { get; }
        HashSet<Ellavan.Spa.Common.Core.Configurations.HostItemKey> AddedItems {get;}
        HashSet<Ellavan.Spa.Common.Core.Configurations.HostItemKey> RemovedItems { get; }
	}
}
