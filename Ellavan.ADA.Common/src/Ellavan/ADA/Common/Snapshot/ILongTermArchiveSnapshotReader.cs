using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common.Repository;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Common.Snapshot
{
	/// <summary>
	/// Reads snapshot information from SINT data repository
	/// </summary>
	public interface ILongTermArchiveSnapshotReader
	{
		/// <summary>
        /// returns all available snapshot using default scope configuration 
		/// </summary>
		IEnumerable<ISnapshotInformation> ReadSnapshots(Guid containerId);

        /// <summary>
		/// returns all available snapshot using default scope configuration 
		/// </summary>
        IEnumerable<ISnapshotInformation> ReadSnapshots(CommonContainerConfiguration configuration);
		
        /// <summary>
        /// Overload taking an explicit scope instead of the default scope configuration used by the
        /// two above.
        /// </summary>
        IEnumerable<ISnapshotInformation> ReadSnapshots(CommonContainerConfiguration configuration, ScopeCommonSettings scope);

    }
}
