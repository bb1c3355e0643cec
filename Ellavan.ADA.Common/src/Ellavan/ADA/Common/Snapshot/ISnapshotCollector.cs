using System.ServiceProcess;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.Common.Snapshot
{
	/// <summary>
	/// Describes ISnapshotCollector interface.
	/// </summary>
	public interface ISnapshotCollector
	{
		/// <summary>
		/// Collects data for snapshot creating.
		/// </summary>
		/// <returns>Snapshot information.</returns>
		ISnapshotInformation Collect();
	}
}
