/*
 * Persists PowerShell connection settings as an XML file with a fixed name inside the directory
 * given to the constructor. Reads and writes go through a synchronized file storage that wraps a
 * backup storage under one storage key. When a load fails, a default instance is written out
 * before TryLoad returns false, so a later load can find the file.
 */
using System.IO;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.ExchangeOnline
{
    public class PowershellConnectionSettingsManager
    {
        #region Constants

        private static readonly string SettingsFileName = "Powershell.Connection.Settings.xml";
        private static readonly string SettingsStorageKey = "PowershellConnectionSettings";

        #endregion

        private readonly string _settingFilePath;
        private readonly ISettingsStorage<PowershellConnectionSettings> _psSettingsStorage = new SynchronizedSettingsFileStorage<PowershellConnectionSettings>(new SettingsFileBackupStorage<PowershellConnectionSettings>(), SettingsStorageKey);

        public PowershellConnectionSettingsManager(string directory)
        {
            _settingFilePath = Path.Combine(directory, SettingsFileName);
        }

        public bool TryLoad(out PowershellConnectionSettings settings)
        {
            if (!_psSettingsStorage.TryLoad(_settingFilePath, out settings))
            {
                // Callers get a non-null object even on failure, with every value at zero.
                settings = new PowershellConnectionSettings();
                Save(settings);
                return false;
            }
            return true;
        }

        public void Save(PowershellConnectionSettings settings)
        {
            _psSettingsStorage.Save(_settingFilePath, settings);
        }
    }
}
