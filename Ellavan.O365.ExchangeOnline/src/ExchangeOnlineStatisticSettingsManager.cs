/*
 * Loads and saves the statistic settings as StatisticSettings.xml in the collector folder derived
 * from a short-term archive path. When loading fails, defaults are returned and are not written to
 * disk.
 */
namespace Ellavan.O365.ExchangeOnline
{
    using System.Diagnostics;
    using System.IO;
    using Ellavan.Auditing.Services;

    public class ExchangeOnlineStatisticSettingsManager
    {
        public static ExchangeOnlineStatisticSettings GetSettings(string shortTermArchivePath)
        {
            var repositoryPathManager = new RepositoryExchOnlinePathManager(shortTermArchivePath);

            var settingsPath = Path.Combine(repositoryPathManager.GetCollectorPath(), "StatisticSettings.xml");

            // Reads go through a synchronized storage wrapper named StatisticSettings, while
            // SaveSettings below writes with the plain storage directly.
            if (new SynchronizedSettingsFileStorage<ExchangeOnlineStatisticSettings>(
                new SettingsFileStorage<ExchangeOnlineStatisticSettings>(),
                "StatisticSettings").TryLoad(settingsPath, out var settings))
            {
                Trace.TraceInformation("Use settings from existing config file");

                return settings;
            }
            
            // Reached whenever TryLoad returns false, so the caller gets enabled snapshots every
            // seven days.
            var defaultSettings = new ExchangeOnlineStatisticSettings();

            Trace.TraceInformation(
                "Creating new statistic settings with values {0}",
                defaultSettings.ToString());

            return defaultSettings;
        }

        /// <summary>
        /// Callers must pass the same archive path used for loading so that both methods resolve
        /// the same file.
        /// </summary>
        public static void SaveSettings(
            string shortTermArchivePath,
            ExchangeOnlineStatisticSettings azureAdStatisticSettings)
        {
            var repositoryPathManager = new RepositoryExchOnlinePathManager(shortTermArchivePath);

            var settingsPath = Path.Combine(repositoryPathManager.GetCollectorPath(), "StatisticSettings.xml");

            var fileStorage = new SettingsFileStorage<ExchangeOnlineStatisticSettings>();

            fileStorage.Save(settingsPath, azureAdStatisticSettings);
        }
    }
}
