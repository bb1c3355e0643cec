/*
 * Contract for a source that builds one snapshot of a SitSnapshot type.
 */
namespace Ellavan.O365.Teams.Snapshots
{
    public interface ISnapshotStorage<T> where T : SitSnapshot
    {
        T Load();
    }
}
