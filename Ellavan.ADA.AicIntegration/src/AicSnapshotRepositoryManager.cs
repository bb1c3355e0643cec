/*
 * Keeps AIC snapshot files in a snapshots folder under a base directory. It builds names for new
 * snapshots from a timestamp and finds the newest existing one. The two wildcard templates give
 * the search patterns the retention policy uses for snapshot and temp files.
 */
namespace Ellavan.ADA.AicIntegration
{
    using System;
    using System.IO;
    using System.Linq;

    using Ellavan.ADA.Common;
    using Ellavan.ADA.Common.Snapshot;
    using Ellavan.Common.Services.IO;

    public class AicSnapshotRepositoryManager : IAicSnapshotRepositoryManager
    {
        public const string TempFileExtension = "tmp";

        private readonly SnapshotInformationManager informationManager;

        private readonly string managerBaseDirectory;

        public AicSnapshotRepositoryManager(string baseDirectory)
        {
            this.managerBaseDirectory = baseDirectory;
            // The information manager is built once for the snapshots folder path, even if that
            // folder does not exist yet.
            this.informationManager = new SnapshotInformationManager(this.GetSnapshotsDirectory(), Settings.PrefixedFileExtension, default(SnapshotType), false);
        }

        public static string AicFileExtensionTemplate => $"*.{Settings.PrefixedFileExtension}";

        public static string TempFileExtensionTemplate => $"*.{AicSnapshotRepositoryManager.TempFileExtension}";

        private string BaseDirectory
        {
            get { return this.managerBaseDirectory; }
        }

        public string GetNew()
        {
            // New snapshot names are built from UTC time.
            return this.GetNew(DateTime.UtcNow);
        }

        public string GetNew(DateTime dateTime)
        {
            this.CreateSnapshotDirectoryIfNotExist();
            // The name is the snapshot prefix plus a date-based name, with its extension replaced
            // by the AIC extension. The folder is created first so the caller can write to the
            // returned path straight away.
            string name = Path.ChangeExtension(ADSnaps_Shared_functions.SNAPSHOT_PREFIX + AD_Utils.ConstructFileName(dateTime), Settings.PrefixedFileExtension);
            return Path.Combine(this.GetSnapshotsDirectory(), name);
        }

        public SnapshotInformation GetLatest()
        {
            // Returns null rather than throwing when the folder is missing. LastOrDefault also
            // gives null when the folder holds no snapshots.
            if (!Directory.Exists(this.GetSnapshotsDirectory()))
            {
                return null;
            }

            return this.informationManager.Snapshots.OrderBy(p => p.TimeOfSnapshot).LastOrDefault();
        }

        public string GetSnapshotsDirectory()
        {
            return Path.Combine(this.BaseDirectory, Settings.SnapshotsFolder);
        }

        private void CreateSnapshotDirectoryIfNotExist()
        {
            var dir = this.GetSnapshotsDirectory();
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }
    }
}
