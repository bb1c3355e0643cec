using System.IO;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.Common.IO
{
    /// <summary>
    /// Written from its callers (ActiveDirectoryChangesStorage, ADSerializationBinder,
    /// SchemaFileLoader): compresses repository files in place and opens them for reading whether
    /// compressed or not, through Ellavan.Common.Services' CompressedFile, so that the files it
    /// writes are the ones CompressedFile.IsFileCompressed recognises.
    /// </summary>
    public static class FileCompressionServices
    {
        public static void Compess(string path)
        {
            CompressedFile.Compess(path);
        }

        /// <summary>The file's content; a compressed file is read from a temporary copy removed on close.</summary>
        public static Stream InitializeStream(string path)
        {
            return new CompressedFile(path).BeginUsingStream();
        }
    }
}
