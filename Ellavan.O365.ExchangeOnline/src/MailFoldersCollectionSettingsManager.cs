/*
 * Loads and saves MailFoldersCollectionSettings as an XML file under the Exchange Online
 * permissions path of the short-term archive. GetSettings reads through a synchronized storage
 * wrapper keyed "MailFoldersCollectionSettings" and returns a new default object when loading
 * fails, without writing it to disk. SaveSettings writes through a plain SettingsFileStorage,
 * without the wrapper.
 */
using System.Diagnostics;
using System.IO;
using Ellavan.Auditing.Services;
using Ellavan.O365.AzureAd;

namespace Ellavan.O365.ExchangeOnline
{
    public class MailFoldersCollectionSettingsManager
    {
        public static MailFoldersCollectionSettings GetSettings(string shortTermArchivePath)
        {
            var exchangeRepositoryManager = new RepositoryExchOnlinePathManager(shortTermArchivePath);
            // Both methods build this path the same way, so changing the file name in only one of
            // them would make saving and loading use different files.
            var settingPath = Path.Combine(exchangeRepositoryManager.GetPermissionsPath(), @"MailFoldersCollectionSettings.xml");
            MailFoldersCollectionSettings settings;
            if (new SynchronizedSettingsFileStorage<MailFoldersCollectionSettings>(new SettingsFileStorage<MailFoldersCollectionSettings>(), "MailFoldersCollectionSettings").TryLoad(settingPath, out settings))
            {
                Trace.TraceInformation("Loading existing settings.");
                return settings;
            }

            var newSettings = new MailFoldersCollectionSettings();
            Trace.TraceInformation("Generating new settings {0}", newSettings.ToString());

            return newSettings;
        }

        public static void SaveSettings(string shortTermArchivePath, MailFoldersCollectionSettings settings)
        {
            var exchangeRepositoryManager = new RepositoryExchOnlinePathManager(shortTermArchivePath);
            var settingPath = Path.Combine(exchangeRepositoryManager.GetPermissionsPath(), @"MailFoldersCollectionSettings.xml");

            new SettingsFileStorage<MailFoldersCollectionSettings>().Save(settingPath, settings);
        }
    }
}
