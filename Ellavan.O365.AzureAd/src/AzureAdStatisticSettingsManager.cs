/*
 * Loads and saves the snapshot-statistic settings as SnapshotStatistic.xml in the Azure AD
 * audit-system folder under the short-term archive path. Loading goes through a synchronized store
 * and falls back to defaults when nothing can be loaded; saving writes the file directly.
 */
using System.Diagnostics;
using System.IO;
using Ellavan.Auditing.Services;

namespace Ellavan.O365.AzureAd
{
    public class AzureAdStatisticSettingsManager
    {
        /// <summary>
        /// Load saved settings for making snapshot for Statistic
        /// </summary>
        public static AzureAdStatisticSettings GetSettings(string shortTermArchivePath)
        {
            var repositoryPathManager = new RepositoryAzureAdPathManager(shortTermArchivePath);

            var fileStorage = new SettingsFileStorage<AzureAdStatisticSettings>();
            string filePath = Path.Combine(repositoryPathManager.GetAuditSystemPath(), "SnapshotStatistic.xml");
            // The name passed here identifies the synchronization for this settings type; the
            // Teams manager passes its own name.
            var syncStore = new SynchronizedSettingsFileStorage<AzureAdStatisticSettings>(fileStorage, "AzureAdStatisticSettings");
            if (syncStore.TryLoad(filePath, out var settings))
            {
                Trace.TraceInformation("Load Azure Ad snapshot statistic settings.");
                return settings;
            }

            // Defaults are snapshots enabled every 7 days; they are logged but not saved here.
            var result = new AzureAdStatisticSettings();
            Trace.TraceInformation("Azure Ad snapshot statistic settings is default: {0}.", result.ToString());

            return result;
        }

        /// <summary>
        /// Save setting for making snapshot for Statistic
        /// </summary>
        public static void SaveSettings(string shortTermArchivePath, AzureAdStatisticSettings azureAdStatisticSettings)
        {
            var repositoryPathManager = new RepositoryAzureAdPathManager(shortTermArchivePath);

            // Builds the same path GetSettings reads, so a saved file is what the next load picks
            // up.
            string filePath = Path.Combine(repositoryPathManager.GetAuditSystemPath(), "SnapshotStatistic.xml");
            SettingsFileStorage<AzureAdStatisticSettings> fileStorage = new SettingsFileStorage<AzureAdStatisticSettings>();
            fileStorage.Save(filePath, azureAdStatisticSettings);
        }
    }
}
