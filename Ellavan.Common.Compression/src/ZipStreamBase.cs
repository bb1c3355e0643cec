/*
 * Abstract base that holds the per-archive state for derived zip streams. It keeps the file name,
 * a native zip handle and the current entry, both settable by subclasses, plus an error helper
 * bound to that file name.
 */
using System.Runtime.InteropServices;
using Ellavan.Common.Compression.Zlib.MiniZip;

namespace Ellavan.Common.Compression
{
    internal abstract class ZipStreamBase
    {
        private readonly string fileName;
        private SafeHandle zipFileHandle;
        private ZipArchiveEntry currentZipArchiveEntry;

        protected readonly ZipStreamErrorHelper ZipStreamErrorHelper;

        protected ZipStreamBase(string fileName)
        {
            // The helper puts this same file name into every exception message it builds, so each
            // failure names the archive.
            ZipStreamErrorHelper = new ZipStreamErrorHelper(fileName);
            this.fileName = fileName;
        }

        protected string FileName
        {
            get { return fileName; }
        }

        protected SafeHandle ZipFileHandle
        {
            get { return zipFileHandle; }
            set { zipFileHandle = value; }
        }

        protected ZipArchiveEntry CurrentZipArchiveEntry
        {
            get { return currentZipArchiveEntry; }
            set { currentZipArchiveEntry = value; }
        }
    }
}
