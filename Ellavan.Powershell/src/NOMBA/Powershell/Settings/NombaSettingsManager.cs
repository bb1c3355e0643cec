using System.Diagnostics;
using System.IO;
using Ellavan.Auditing.Services;

namespace NOMBA.Powershell.Settings
{
    /// <summary>
    /// Manages mailbox settings file.
    /// </summary>
    public class NombaSettingsManager
    {
        /// <summary>
        /// Full path of the settings file, fixed at construction from the given directory.
        /// </summary>
        private readonly string _settingsFilePath;
        private readonly string _settingsFileName = StringLookup.Lookup(-2060006908);
        private SettingsFileBackupStorage<NombaSettingsXml> listManager = new SettingsFileBackupStorage<NombaSettingsXml>();

        /// <summary>
        /// Initializes a new instance of the <see cref="NombaSettingsManager"/> class for the specified directory.
        /// </summary>
        /// <param name="directory">The directory where the settings file is stored.</param>
        public NombaSettingsManager(string directory)
        {
            _settingsFilePath = Path.Combine(directory, _settingsFileName);
        }

        /// <summary>
        /// Loads settings for NOMBA mailboxes previously saved to XML file.
        /// If there is no file yet, returns default settings.
        /// </summary>
        public NombaSettingsXml Load()
        {
            NombaSettingsXml settings;

            // On a failed load, defaults are created and written back, so the next load finds a
            // file.
            if (!listManager.TryLoad(_settingsFilePath, out settings))
            {
                Trace.TraceError(StringLookup.Lookup(-2060006852), _settingsFilePath);
                settings = NombaSettingsFactory.CreateDefaultNombaMailboxSettings();
                //save default - maybe no default settings file was found
                Save(settings);
                Trace.TraceError(StringLookup.Lookup(-2060006667), settings.ToString());
            }

            return settings;
        }

        /// <summary>
        /// Saves specified settings to XML file.
        /// </summary>
        public void Save(NombaSettingsXml settings)
        {
            // Null settings are ignored and nothing is written.
            if (settings == null)
                return;

            listManager.Save(_settingsFilePath, settings);
        }
    }
}
