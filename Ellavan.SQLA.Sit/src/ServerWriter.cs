/*
 * Holds the zip archive stream, the helper and the cancellation token for writing server snapshot
 * data, and prepares a "flush" subfolder of the given temporary directory for merge files.
 */
using Ellavan.Common.Compression;
using Ellavan.SQLA.Sit.Snapshot.Writer;
using System.IO;

internal sealed partial class ServerWriter : IServerWriter
{
    private readonly Ellavan.Common.Compression.ZipArchiveStream archiveStream;
    private readonly string TmpDir;
    private readonly ArchiveHelper factory;
    private readonly Ellavan.Common.Sit.Cancellation.CancellationToken token;

    public ServerWriter(Ellavan.Common.Compression.ZipArchiveStream stream, string tmpdir, Ellavan.Common.Sit.Cancellation.CancellationToken cancellationToken)
    {
        this.archiveStream = stream;
        // Every merge file goes into this subfolder. It is created here so that later writes into
        // it do not fail on a missing directory.
        this.TmpDir = Path.Combine(tmpdir, "flush");
        if (!Directory.Exists(TmpDir))
        {
            Directory.CreateDirectory(TmpDir);
        }
        this.factory = new ArchiveHelper();
        this.token = cancellationToken;
    }

    private string GetFullMergeFileName(string file)
    {
        // If file is an absolute path, Path.Combine returns it unchanged and the flush folder is
        // ignored.
        return Path.Combine(this.TmpDir, file);
    }
}
