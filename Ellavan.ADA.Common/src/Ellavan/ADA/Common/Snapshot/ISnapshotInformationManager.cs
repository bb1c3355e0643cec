using System.Collections.Generic;

namespace Ellavan.ADA.Common.Snapshot
{
	/// <summary>
	/// Previous and Next move through the Snapshots linked list relative to a given snapshot. The
	/// result at either end of the list depends on the implementation.
	/// </summary>
	public interface ISnapshotInformationManager
	{
		/// <summary>
		/// Returns linked list of backup files.
		/// </summary>
		LinkedList<SnapshotInformation> Snapshots { get; }

        /// <summary>
        /// Returns previous snapshot node information
        /// </summary>
        /// <param name="snapshot">Snapshot from which should retrieve previous</param>
        /// <returns>Previous snapshot information node</returns>
        SnapshotInformation Previous(SnapshotInformation snapshot);

	    /// <summary>
	    /// Returns next snapshot node information
	    /// </summary>
	    /// <param name="snapshot">Snapshot from which should retrieve next</param>
	    /// <returns>Next snapshot information node</returns>
	    SnapshotInformation Next(SnapshotInformation snapshot);
	}
}
