/*
 * Provides a SnapshotPairInfo through one parameterless call.
 */
namespace Ellavan.ADA.Common.Snapshot
{
    public interface ISnapshotInfoProvider
    {
        SnapshotPairInfo GetSnapshotInfo(); 
    }

}
