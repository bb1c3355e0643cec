/*
 * Keeps the data collection settings in a settings.xml file inside the given temp folder, using a
 * file storage with backup. Load must run before Settings is read, because Settings is null until
 * then. Save writes whatever Settings currently holds.
 */
using System.Diagnostics;
using System.IO;

using Ellavan.Auditing.Services;

namespace Ellavan.O365.AzureAd
{
    class DataCollectionSettingsManager
    {
        private readonly ISettingsStorage<DataCollectionSettings> _dataCollectionStorage = new SettingsFileBackupStorage<DataCollectionSettings>();
        private readonly string _settingsPath;
        DataCollectionSettings _dataCollectionSettings;

        public DataCollectionSettingsManager(string tempFolderPath)
        {
            _settingsPath = Path.Combine(tempFolderPath, "settings.xml");
        }

        public DataCollectionSettings Settings
        {
            get { return _dataCollectionSettings; }
        }

        private void SetLoadedSettings(DataCollectionSettings settings)
        {
            _dataCollectionSettings = settings;
        }

        public void Load()
        {

            DataCollectionSettings settings = null;
            // A failed load does not throw: the failure is logged as an error and replaced by a
            // new instance with default times, so processing can go on.
            if (!_dataCollectionStorage.TryLoad(_settingsPath, out settings))
            {

                Trace.TraceError("Failed to load data collection settings from '{0}'", _settingsPath);
                SetLoadedSettings(new DataCollectionSettings());
                Trace.TraceError("Default data collection settings are used: {0}", Settings.ToString());

                return;
            }

            SetLoadedSettings(settings);
        }

        public void Save()
        {
            _dataCollectionStorage.Save(_settingsPath, Settings);
        }
    }
}
