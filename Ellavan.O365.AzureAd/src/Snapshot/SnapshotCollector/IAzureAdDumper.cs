/*
 * Contract for a named collector with one parameterless Collect call.
 */
namespace Ellavan.O365.AzureAd.Snapshot.SnapshotCollector
{
    public interface IAzureAdDumper
    {
        void Collect();
        string Name { get; }
    }
}
