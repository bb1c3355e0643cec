/*
 * ISnapshotUploader accepts objects or hierarchical data and commits them;
 * ISnapshotUploaderContext adds Open, Close, Refresh and an IsOpen flag.
 */
namespace Ellavan.Common.StateInTimeUpload
{
    public interface ISnapshotUploaderContext : ISnapshotUploader
    {
        void Open();

        void Close();

        void Refresh();

        bool IsOpen { get; }
    }

    public interface ISnapshotUploader
    {
        void Append(IConfRepObject obj);

        void Append(HierarchicalData data);

        void Commit();
    }
}
