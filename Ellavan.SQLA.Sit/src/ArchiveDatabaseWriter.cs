/*
 * Prepares a writer for one database inside a snapshot archive. The constructor stores the zip
 * container, cancellation token and a new archive helper, and makes sure the database's own folder
 * exists before anything is written there. GetObjFullPath resolves an object's relative path
 * against that folder.
 */
using CancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken;
using System.IO;
using Ellavan.Common.Compression;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Sit.Snapshot.Writer;

internal sealed partial class ArchiveDatabaseWriter : IDatabaseWriter
{
    private readonly ZipArchiveStream _container;
    private readonly string _databasePath;
    private readonly ArchiveHelper _archiveHelper;
    private readonly CancellationToken _cancellationToken;

    public ArchiveDatabaseWriter(ZipArchiveStream container, string databasesPath, int databaseId, CancellationToken cancellationToken)
    {
        _container = container;
        // Each database gets its own folder named by its id, for example databasesPath\5, created
        // when absent.
        _databasePath = Path.Combine(databasesPath, databaseId.ToString());
        if (!Directory.Exists(_databasePath))
        {
            Directory.CreateDirectory(_databasePath);
        }

        _archiveHelper = new ArchiveHelper();
        _cancellationToken = cancellationToken;
    }

    /// <summary>
    /// Path.Combine returns objPath unchanged when it is rooted, so only relative paths end up
    /// inside the database folder.
    /// </summary>
    private string GetObjFullPath(string objPath)
    {
        return Path.Combine(_databasePath, objPath);
    }
}
