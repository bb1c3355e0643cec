/*
 * Loads and saves NombaOnlineSettings as NombaOnlineSettings.xml in a given directory. Whenever
 * loading fails, it writes the factory defaults to that file so later loads read them back.
 */
using Ellavan.Auditing.Services;
using System.Diagnostics;
using System.IO;

namespace Ellavan.O365.ExchangeOnline.Settings
{
    public class NombaOnlineSettingsManager
    {
        private readonly string moduleSettingName = "NombaOnlineSettings.xml";
        private readonly string nombaOnlineSettingsFilePath;
        private SettingsFileBackupStorage<NombaOnlineSettings> fileStorage = new SettingsFileBackupStorage<NombaOnlineSettings>();

        public NombaOnlineSettingsManager(string directory)
        {
            nombaOnlineSettingsFilePath = Path.Combine(directory, moduleSettingName);
        }

        public NombaOnlineSettings Load()
        {
            // When TryLoad reports failure, the four-type defaults are built, saved to the same
            // path and returned.
            if (!fileStorage.TryLoad(nombaOnlineSettingsFilePath, out var loaded))
            {
                Trace.TraceError("{0} does not exist.", nombaOnlineSettingsFilePath);
                loaded = NombaOnlineSettingsFactory.CreateDefaultNombaOnlineMailboxSettings();
                Save(loaded);
                Trace.TraceError("Default Nomba Online Settings: {0}", loaded);
            }

            return loaded;
        }

        public void Save(NombaOnlineSettings settings)
        {
            // A null argument is ignored, so nothing is written.
            if (settings == null)
                return;

            fileStorage.Save(nombaOnlineSettingsFilePath, settings);
        }
    }
}
