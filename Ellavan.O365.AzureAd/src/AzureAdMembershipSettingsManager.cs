/*
 * Loads and saves AzureAdMembershipSettings as AzureAdMembershipSettings.xml in the audit system
 * folder that RepositoryAzureAdPathManager derives from a content folder. When loading fails,
 * GetSettings falls back to a fresh default instance.
 */
using Ellavan.Auditing.Services;

using System.IO;

namespace Ellavan.O365.AzureAd
{
    internal class AzureAdMembershipSettingsManager
    {
        public const string FileName = "AzureAdMembershipSettings.xml";

        public static AzureAdMembershipSettings GetSettings(string contentFolder)
        {
            var pathManager = new RepositoryAzureAdPathManager(contentFolder);
            string settingsFilePath = Path.Combine(pathManager.GetAuditSystemPath(), FileName);

            // Loading goes through the synchronized wrapper, which is given the file name;
            // SaveSettings below writes with the bare SettingsFileStorage.
            var storage = new SynchronizedSettingsFileStorage<AzureAdMembershipSettings>(new SettingsFileStorage<AzureAdMembershipSettings>(), FileName);

            if (storage.TryLoad(settingsFilePath, out AzureAdMembershipSettings settings))
            {
                System.Diagnostics.Trace.TraceInformation("EntraId membership collection settings loaded");
                
                return settings;
            }

            // A failed load yields defaults that are returned but not written back, so the next
            // call reads the file again, and a file saved later is then picked up.
            var defaultSettings = new AzureAdMembershipSettings();

            System.Diagnostics.Trace.TraceInformation("Cannot load EntraId membership settings. Default will be created.\n{0}", defaultSettings.ToString());

            return defaultSettings;
        }

        /// <summary>
        /// Writes settings to the same path GetSettings reads, so a saved file is loaded on later
        /// calls.
        /// </summary>
        public static void SaveSettings(string contentFolder, AzureAdMembershipSettings settings)
        {
            var pathManager = new RepositoryAzureAdPathManager(contentFolder);
            string settingsFilePath = Path.Combine(pathManager.GetAuditSystemPath(), FileName);

            var storage = new SettingsFileStorage<AzureAdMembershipSettings>();
            storage.Save(settingsFilePath, settings);
        }
    }
}
