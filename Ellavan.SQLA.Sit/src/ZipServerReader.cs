/*
 * Reads files for a server snapshot from a zip archive, resolving each requested file name to an
 * entry under a folder derived from the given full name.
 */
using Ellavan.Common.Compression;
using Ellavan.SQLA.Sit.Snapshot.Common;
using Ellavan.SQLA.Sit.Snapshot.Reader;
using System.IO;

internal sealed partial class ZipServerReader : IServerReader
{
    private readonly ArchiveHelper _fileNameProvider;
    private readonly ZipArchiveFile2 _zipFile;
    private readonly string _fullName;

    public ZipServerReader(ZipArchiveFile2 zipftFile, string fullName)
    {
        this._zipFile = zipftFile;
        this._fullName = Path.Combine(fullName, ".data");
        this._fileNameProvider = new ArchiveHelper();
    }

    private Stream StreamFile(string fileName)
    {
        string withoutExtension = Path.GetFileNameWithoutExtension(this._fullName);
        // A null result from GetInputStream is replaced by an empty stream, so callers get a
        // Stream instead of null.
        return this._zipFile.GetInputStream(withoutExtension + "\\" + fileName) ?? new StreamEmpty();
    }
}
