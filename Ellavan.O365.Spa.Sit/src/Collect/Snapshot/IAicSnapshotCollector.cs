/*
 * Public contract with one call that collects an AIC snapshot.
 */
namespace Ellavan.O365.Spa.Sit.Collect.Snapshot {
	public interface IAicSnapshotCollector {
		void CollectAicSnapshot();
	}
}
