/*
 * Extends the common database facade parameters with AIC pieces: a per-host rights map provider, a
 * local sessions provider, a session snapshot synchronizer, a trustee cache lock and AIC
 * collection data storage.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Task;

namespace Ellavan.O365.Spa.Sit.Database {
	interface IParameters : Ellavan.Spa.Common.Sit.Database.DatabaseFacade.IParameters {
		/// <summary>
		/// For each host item key, maps each rights mapping source to a set of strings.
		/// </summary>
		IContextProvider<HostItemKey, Dictionary<AicRightsMappingSource, HashSet<string>>> AicRightsMapProvider {
			get;
		}
		IProvider<IContainerSessionsExtended> AicLocalSessionsProvider {
			get;
		}
		AicSessionSnapshotsSynchronizer AicSessionSnapshotsSynchronizer {
			get;
		}
		ILockPolicy AicTrusteeCacheLock {
			get;
		}
		CollectionDataStorage CollectionAicDataStorage {
			get;
		}
	}
}
