namespace Ellavan.O365.Spa.Sit.Collect.Manager
{
    // The other half of ItemAicSnapshotPathProvider, lost from the tree: the folder names of its temp
    // snapshot path. The snapshot folders are named as ItemSnapshotPathProvider names them
    // ("snapshot", "snapshotraw"); the tool and collect folders stand in their plainest form.
    internal partial class ItemAicSnapshotPathProvider
    {
        private const string ToolName = "Aic";
        private const string CollectFolderName = "Collect";
        private const string SnapshotFolderName = "snapshot";
        private const string RawSnapshotFolderName = "snapshotraw";
    }
}
