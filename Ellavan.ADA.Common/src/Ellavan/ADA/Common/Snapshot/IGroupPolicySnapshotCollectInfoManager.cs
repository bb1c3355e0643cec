using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.Common.Snapshot
{
	/// <summary>
	/// Exposes methods for SnapshotCollectInfo object load and save operations.
	/// </summary>
	public interface IGroupPolicySnapshotCollectInfoManager
	{
		/// <summary>
		/// Tries to load GroupPolicySnapshotCollectInfo object from storage.
		/// </summary>
		/// <param name="snapshotFilePath">Path to a snapshot file that is in the same directory with data storage file.</param>
		/// <param name="snapshotCollectInfo">Loaded GroupPolicySnapshotCollectInfo object.</param>
		/// <returns>true if object was successfully loaded, false otherwise.</returns>
		bool TryLoad(string snapshotFilePath, out GroupPolicySnapshotCollectInfoContainer snapshotCollectInfo);
		/// <summary>
		/// Saves GroupPolicySnapshotCollectInfo object to object storage.
		/// </summary>
		/// <param name="snapshotFilePath">Path to a snapshot file that is in the same directory with data storage file.</param>
		void Save(string snapshotFilePath, GroupPolicySnapshotCollectInfoContainer snapshotCollectInfoContainer);
	}
}
