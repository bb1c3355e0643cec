/*
 * Loads and saves AicSnapshotStatusSettings in a single file. Its path, the default status
 * settings file name under the given base directory, is fixed at construction, and both operations
 * delegate to a SettingsFileBackupStorage.
 */
namespace Ellavan.ADA.AicIntegration
{
    using System.IO;

    using Ellavan.Auditing.Services;

    internal class AicSnapshotStatusSettingsManager
    {
        private string filePath;

        private readonly ISettingsStorage<AicSnapshotStatusSettings> storage = new SettingsFileBackupStorage<AicSnapshotStatusSettings>();

        public AicSnapshotStatusSettingsManager(string baseDirectory)
        {
            this.SetFilePath(Path.Combine(baseDirectory, Settings.defaultSnapshotStatusSettingsFile));
        }

        public string FilePath
        {
            get { return this.filePath; }
        }

        /// <summary>
        /// Returns the storage's result unchanged, so callers must check it before using the
        /// settings.
        /// </summary>
        public bool TryLoad(out AicSnapshotStatusSettings settings)
        {
            return this.storage.TryLoad(this.FilePath, out settings);
        }

        public void Save(AicSnapshotStatusSettings settings)
        {
            this.storage.Save(this.FilePath, settings);
        }

        private void SetFilePath(string value)
        {
            this.filePath = value;
        }
    }
}
