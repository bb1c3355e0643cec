/*
 * Loads and saves the Teams collection settings in the Azure AD audit-system folder of the
 * short-term archive, in the same way as the snapshot-statistic settings manager: a synchronized
 * load with a default fallback and a direct save.
 */
using System.Diagnostics;
using System.IO;
using Ellavan.Auditing.Services;

namespace Ellavan.O365.AzureAd
{
    public class AzureAdTeamsSettingsManager
    {
        /// <summary>
        /// Public so other code can find the same file; load and save both combine it with the
        /// audit-system path.
        /// </summary>
        public const string FileName = "AzureAdTeamsSettings.xml";
        /// <summary>
        /// Load saved settings for AzureAD Teams reports
        /// </summary>
        public static AzureAdTeamsSettings GetSettings(string shortTermArchivePath)
        {
            var repositoryPathManager = new RepositoryAzureAdPathManager(shortTermArchivePath);

            var fileStorage = new SettingsFileStorage<AzureAdTeamsSettings>();
            var filePath = Path.Combine(repositoryPathManager.GetAuditSystemPath(), FileName);
            var syncStore = new SynchronizedSettingsFileStorage<AzureAdTeamsSettings>(fileStorage, "AzureAdTeamsSettings");
            if (syncStore.TryLoad(filePath, out var settings))
            {
                Trace.TraceInformation("Load AzureAd teams settings.");
                return settings;
            }

            // When loading fails, all properties keep their initializer values, e.g. batches of
            // 100, 2 retries and a Graph batch size of 20, and the whole set is logged one
            // property per line.
            var result = new AzureAdTeamsSettings();
            Trace.TraceInformation("AzureAd teams settings is default: {0}.", result.ToString());

            return result;
        }

        /// <summary>
        /// Save settings for AzureAD Teams reports
        /// </summary>
        public static void SaveSettings(string shortTermArchivePath, AzureAdTeamsSettings azureAdStatisticSettings)
        {
            var repositoryPathManager = new RepositoryAzureAdPathManager(shortTermArchivePath);

            var filePath = Path.Combine(repositoryPathManager.GetAuditSystemPath(), FileName);
            var fileStorage = new SettingsFileStorage<AzureAdTeamsSettings>();
            fileStorage.Save(filePath, azureAdStatisticSettings);
        }
    }
}
