// Added: lost from the tree; written from its callers (015's ExchangeCollectWorkItem, 017's
// GroupPolicySnapshotWorkItem hand it the snapshot they just took, and the event collector packs
// the DCs' event-log timestamps into the file it names): the timestamp file beside the snapshot,
// with the "ts" extension RepositoryRetentionPolicy clears.
using System.IO;

namespace Ellavan.ADA.Common
{
    public static partial class ADSnapshot
    {
        public static string GetTimeStampFile(string snapshotFileName)
        {
            return Path.ChangeExtension(snapshotFileName, "ts");
        }
    }
}
