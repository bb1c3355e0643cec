// The rest of SnapshotFileProvider, written from its caller (ExtractedFileStream): the snapshot file
// is opened, and a compressed one decompressed into the provider's temporary file.
using System.IO;
using Ellavan.ADA.Common.IO;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions
{
    public partial class SnapshotFileProvider
    {
        private FileStream ExtractFileStream()
        {
            return new CompressedFile(snapshotFilePath).BeginUsingStream(tempFileNameCreator);
        }
    }
}
