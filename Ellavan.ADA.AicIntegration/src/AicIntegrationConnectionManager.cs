using System.IO;
using Ellavan.Auditing.Services;

namespace Ellavan.ADA.AicIntegration
{
    /// <summary>
    /// Stores connection to integration db
    /// </summary>
    internal class AicIntegrationConnectionManager
    {
        private string _filePath;
        /// <summary>
        /// Reads and writes go through the backup-file storage, so the settings file is not written
        /// to directly.
        /// </summary>
        private readonly ISettingsStorage<AicConnectionSettings> _connectionSettingsStorage = new SettingsFileBackupStorage<AicConnectionSettings>();

        /// <summary>
        /// Initializes aic integration connection manager
        /// </summary>
        /// <param name="settingsDir">Settings directory</param>
        public AicIntegrationConnectionManager(string settingsDir)
        {
            SetFilePath(Path.Combine(settingsDir, AicIntegrationConstants.XmlConnnectionSettingsFile));
        }

        /// <summary>
        /// Gets file path
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
        }

        private void SetFilePath(string filePath)
        {
            _filePath = filePath;
        }

        /// <summary>
        /// Load aic integration Settings
        /// </summary>
        /// <param name="settings">Settings</param>
        public void Load(out AicConnectionSettings settings)
        {
            // Any failed load, whether the file is missing or unreadable, replaces the file with
            // defaults, and earlier values are lost.
            bool success = _connectionSettingsStorage.TryLoad(FilePath, out settings);
            if (!success)
            {
                settings = new AicConnectionSettings();
                Save(settings);
            }
        }

        /// <summary>
        /// Save aic integration settings
        /// </summary>
        /// <param name="settings">Settings</param>
        public void Save(AicConnectionSettings settings)
        {
            _connectionSettingsStorage.Save(FilePath, settings);
        }
    }
}
