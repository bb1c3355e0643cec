/*
 * Keeps upgrade settings in an UpgradeSettings.xml file inside a given directory and holds the
 * loaded object in memory. Load reads the file through a separate SettingsFileStorage instance
 * and, when that read fails, falls back to a new UpgradeSettings, so Settings is non-null after
 * Load. Save writes the held object back to the same file.
 */
using System.IO;
using Ellavan.Auditing.Services;

namespace Ellavan.ADA.Workflow.Upgrade
{
    public class UpgradeSettingsManager : SettingsFileStorage<UpgradeSettings>
    {
        // The folder of the scope's repository the group policy upgrade (017) keeps its settings in.
        public const string UpgradeFolderName = "Upgrade";

        private readonly SettingsFileStorage<UpgradeSettings> _helper = new SettingsFileStorage<UpgradeSettings>();

        private readonly string _settingsFile;

        /// <summary>
        /// Null until Load runs, which is why Save checks Settings first.
        /// </summary>
        private UpgradeSettings _settings;

        public UpgradeSettingsManager(string directory)
        {
            // The path is fixed at construction; for example, directory "Scope" gives
            // "Scope\UpgradeSettings.xml" on Windows.
            _settingsFile = Path.Combine(directory, "UpgradeSettings.xml");
        }

        public UpgradeSettings Settings
        {
            get { return _settings; }
        }

        private void SetSettings(UpgradeSettings settings)
        {
            _settings = settings;
        }

        public void Load()
        {
            UpgradeSettings settings;
            if (_helper.TryLoad(_settingsFile, out settings))
            {
                SetSettings(settings);
                return;
            }

            // When TryLoad reports failure, defaults replace any earlier loaded settings, so a
            // later Save writes those defaults to the file.
            SetSettings(new UpgradeSettings());
        }

        public void Save()
        {
            // Before Load has run, Save writes nothing.
            if (Settings != null)
            {
                _helper.Save(_settingsFile, Settings);
            }
        }
    }
}
