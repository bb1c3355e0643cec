using System.IO;
using Ellavan.Auditing.Properties;
using Ellavan.Auditing.Services;

namespace Ellavan.ADA.Common.Settings
{
    /// <summary>
    /// Provides implementation for collector settings managers, 
    /// allows to load and save settings in scope specific and common settings storage. 
    /// </summary>
    /// <typeparam name="T">
    ///     This type specifies type of settings
    ///     which should be managed by current manager.
    ///  </typeparam>
    public abstract class CollectorSettingsManager<T> where T : VersionSettings, new()
    {
        /// <summary>
        /// Suffix to identify the instance
        /// </summary>
        public static readonly string InstanceIdSuffix = ResourceStrings.GetString(-1403148920);

        private readonly string scopeName;

        /// <summary>
        /// Path to ShortTerm repository
        /// </summary>
        private readonly string shortTermPath;

        /// <summary>
        /// Name of the setting storage
        /// </summary>
        private readonly string settingsFileName;

        public CollectorSettingsManager(string shortTermPath, string scopeName, string settingsFileName)
        {
            this.scopeName = scopeName;
            this.shortTermPath = shortTermPath;
            this.settingsFileName = settingsFileName;
            this.InstanceId = settingsFileName + InstanceIdSuffix;
        }

        /// <summary>
        /// Returns InstanceId
        /// </summary>
        protected string InstanceId { get; private set; }

        /// <summary>
        /// Gets settings from settings manager. 
        /// Firstly manager will try to get settings from the scope specific store.
        /// If there are no settings there, manager gets settings from the common
        /// store, creating and saving default settings when none exist.
        /// Settings of an outdated version are updated and saved.
        /// </summary>
        public T GetSettings()
        {
            // The scope-specific file path is built by plain concatenation, so the resource
            // strings must supply any separators between the directory, scope name and file name.
            var settingsStore = new FileObjectStore<T>(
                Path.Combine(shortTermPath,
                    Properties.Resources.CollectorSettingsDirectoryName + scopeName + Properties.Resources.SettingsFolderName + settingsFileName), 
                InstanceId);

            if (settingsStore.TryLoad(out var settings))
            {
                // Settings of an outdated version are upgraded and saved back in place, so the
                // upgrade runs only once per file.
                if (!VersionSettingsManager.CheckVersion(new VersionSettings(settings.Major, settings.Minor)))
                {
                    //update
                    settings = VersionSettingsManager.UpdateSettings(settingsFileName, settings);
                    settingsStore.Save(settings);
                }

                return settings;
            }

            // Fallback to the common store, shared by all scopes; defaults created here are saved
            // to the common file, not the scope one.
            settingsStore = new FileObjectStore<T>(
                Path.Combine(shortTermPath,
                    Properties.Resources.CollectorSettingsDirectoryName + Properties.Resources.SettingsFolderName + settingsFileName), 
                InstanceId);

            if (!settingsStore.TryLoad(out settings))
            {
                settings = new T();
                settingsStore.Save(settings);
            }
            else if (!VersionSettingsManager.CheckVersion(new VersionSettings(settings.Major, settings.Minor)))
            {
                //update
                settings = VersionSettingsManager.UpdateSettings(settingsFileName, settings);
                settingsStore.Save(settings);
            }

            return settings;
        }
    }
}
