using System.IO;
using Ellavan.Auditing.Services;

namespace Ellavan.ADA.AicIntegration
{
    internal class AicIntegrationSettingsManager
    {
        private string _filePath;
        private readonly ISettingsStorage<AicIntegrationSettings> _settingsStorage = new SettingsFileBackupStorage<AicIntegrationSettings>();

        /// <summary>
        /// Initializes application integration settings verifier
        /// </summary>
        /// <param name="settingsDir">Settings directory</param>
        public AicIntegrationSettingsManager(string settingsDir)
        {
            SetFilePath(Path.Combine(settingsDir, AicIntegrationConstants.XmlSettingsFile));            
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
        /// Load application integration settings
        /// </summary>
        /// <param name="settings">Settings</param>
        public void Load(out AicIntegrationSettings settings)
        {
            // When loading fails, defaults are written back in place of the old file, so a broken
            // file is overwritten.
            bool success = _settingsStorage.TryLoad(FilePath, out settings);
            if(!success)
            {
                settings = new AicIntegrationSettings();
                Save(settings);
            }
        }

        /// <summary>
        /// Save application integration settings
        /// </summary>
        /// <param name="settings">Settings</param>
        public void Save(AicIntegrationSettings settings)
        {
            _settingsStorage.Save(FilePath, settings);
        }
    }
}
