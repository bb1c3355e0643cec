using System.Collections.Generic;
using System.IO;
using Ellavan.Auditing.Services;

namespace Ellavan.O365.AzureAd
{
    /// <summary>
    /// A repository directory that does not exist yet counts as having no files, so callers see an
    /// empty list rather than an error from the base listing.
    /// </summary>
    public class SnapshotRepositoryManager : DateTimeFileRepositoryManager
    {
        /// <summary>
        /// Lost from the tree; its callers pass the snapshot folder alone: the snapshots are the
        /// files of that folder named by their UTC time, with the snapshot extension.
        /// </summary>
        public SnapshotRepositoryManager(string directory)
            : base(directory, Snapshot.Resources.FilesReasonFilter)
        {
        }

        public override IList<string> GetFiles()
        {
            if (!System.IO.Directory.Exists(Directory))
            {
                IList<string> result = new List<string>();
                return result;
            }

            return base.GetFiles();
        }
    }
}
