// Written from its callers (154's SqlaSitManagerServiceFactory, 151's SitSnapshotIxdevoService, both
// importing Ellavan.SQLA.Sit.Snapshot.Reader) and the interface it implements (ISnapshotReader): the
// reader of a stored SQL Server snapshot, lost from the tree. The path is the snapshot archive (153
// SnapshotArchiveWriter's file); the server part and each database part are read from it by 153's
// archive readers.
using Ellavan.Common.Compression;

namespace Ellavan.SQLA.Sit.Snapshot.Reader
{
    public sealed class SnapshotReader : ISnapshotReader
    {
        private readonly string path;
        private readonly ZipArchiveFile2 archive;

        public SnapshotReader(string path)
        {
            this.path = path;
            archive = new ZipArchiveFile2(path);
        }

        public IServerReader GetServerReader() => new ZipServerReader(archive, path);

        public IDatabaseReader GetDatabaseReader(int id) => new ZipDatabaseReader(archive, id);

        public void Dispose() => archive.Dispose();
    }
}
