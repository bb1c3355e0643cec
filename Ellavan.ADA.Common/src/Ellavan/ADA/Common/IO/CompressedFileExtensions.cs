using System.IO;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.Common.IO
{
    /// <summary>
    /// Written from its callers (008 AicSnaphotMemberReader, 022 SnapshotUploadService): opens the
    /// file as CompressedFile.BeginUsingStream does, but a compressed file is decompressed into a
    /// temporary file named by the given creator (e.g. in the repository's own folder), which is
    /// removed when the returned stream is closed.
    /// </summary>
    public static class CompressedFileExtensions
    {
        public static FileStream BeginUsingStream(this CompressedFile file, ITempFileNameCreator tempNameCreator)
        {
            using (Stream source = file.GetStreamWithoutDecompress())
            {
                var plain = source as FileStream;
                if (plain != null)
                    return new FileStream(plain.Name, FileMode.Open, FileAccess.Read, FileShare.Read);

                string tempFile = tempNameCreator.GetTempFileName(string.Empty);
                try
                {
                    using (var target = new FileStream(tempFile, FileMode.Create, FileAccess.Write))
                        source.CopyTo(target);
                    return new FileStream(tempFile, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose);
                }
                catch
                {
                    if (File.Exists(tempFile))
                        File.Delete(tempFile);
                    throw;
                }
            }
        }
    }
}
