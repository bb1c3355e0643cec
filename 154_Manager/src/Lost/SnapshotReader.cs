// Written from its caller (SqlaSitManagerServiceFactory) and the interface it implements
// (ISnapshotReader): the reader of a stored SQL Server snapshot, lost from Ellavan.SQLA.Sit.Manager.
// The path is the snapshot archive (153 SnapshotArchiveWriter's file); the server part and each
// database part are read from it by 153's archive readers.
using Ellavan.Common.Compression;
using Ellavan.SQLA.Sit.Snapshot.Reader;

namespace Ellavan.SQLA.Sit.Manager
{
    internal sealed class SnapshotReader : ISnapshotReader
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
