// Written from its implementers and callers (ItemCollector, SnapshotCollector, BackgroundTaskManagerProxy,
// whose factories hand one ISitCollector out as each of the collector roles): a collector that runs
// every collection pass, lost from this part (147 has its on-premises counterpart).
namespace Ellavan.O365.Spa.Sit.Collect.Snapshot
{
    internal interface ISitCollector : ISnapshotCollector, IStatisticsCollector, IAicSnapshotCollector, ITeamsSnapshotCollector
    {
    }
}
