namespace Ellavan.ADA.Common.Snapshot
{
    /// <summary>
    /// Declares interface to store temporary map data.
    /// </summary>
    public interface ISnapshotMapDataStorage
    {
        /// <summary>
        /// Appends snapshot map data to the end of the storage.
        /// </summary>
        /// <param name="data">Map data to append.</param>
        /// <param name="contents">String contents this map will be used for.</param>
        void Append(SnapshotMapData data, string contents);
    }
}
