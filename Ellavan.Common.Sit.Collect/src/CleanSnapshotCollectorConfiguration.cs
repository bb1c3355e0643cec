namespace Ellavan.Common.Sit.Collect
{
    /// <summary>
    /// Lost from the decompiled tree, written from its callers (ItemSnapshotCollectorHost.Clean,
    /// 057 ItemConfiguration, 154 ItemConfigurationConverter): how many failed snapshot files and
    /// directories a collector keeps when it cleans up. Compared by value, like the other
    /// configuration classes, so a changed setting is noticed.
    /// </summary>
    public class CleanSnapshotCollectorConfiguration
    {
        private readonly int keepFailSnapshotCount;
        private readonly int keepFailDirectoryCount;

        public CleanSnapshotCollectorConfiguration(int keepFailSnapshotCount, int keepFailDirectoryCount)
        {
            this.keepFailSnapshotCount = keepFailSnapshotCount;
            this.keepFailDirectoryCount = keepFailDirectoryCount;
        }

        public int KeepFailSnapshotCount
        {
            get { return keepFailSnapshotCount; }
        }

        public int KeepFailDirectoryCount
        {
            get { return keepFailDirectoryCount; }
        }

        public override bool Equals(object obj)
        {
            var other = obj as CleanSnapshotCollectorConfiguration;
            return other != null
                && KeepFailSnapshotCount == other.KeepFailSnapshotCount
                && KeepFailDirectoryCount == other.KeepFailDirectoryCount;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (KeepFailSnapshotCount * 397) ^ KeepFailDirectoryCount;
            }
        }

        public override string ToString()
        {
            return "KeepFailSnapshotCount: " + KeepFailSnapshotCount + ", KeepFailDirectoryCount: " + KeepFailDirectoryCount;
        }
    }
}
