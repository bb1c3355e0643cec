/*
 * Internal contract with one call that collects a Teams snapshot.
 */
namespace Ellavan.O365.Spa.Sit.Collect.Snapshot {
	internal interface ITeamsSnapshotCollector {
		void CollectTeamsSnapshot();
	}
}
