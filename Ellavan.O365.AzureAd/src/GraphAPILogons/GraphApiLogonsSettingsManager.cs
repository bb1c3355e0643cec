/*
 * Loads and saves three settings objects as files in one directory: collection settings
 * (settings.dat), verifier settings (vsettings.dat) and verifier history (VerifierData). Each type
 * has its own storage instance, a backup file storage wrapped in a synchronized one. Loading a
 * file that can't be read yields a default-constructed object and writes it straight away. The
 * file then exists on the next load.
 */
using System.IO;
using Ellavan.Auditing.Services;

namespace Ellavan.O365.AzureAd.GraphApiLogons
{
    /// <summary>
    /// Abstracts logons settings load
    /// </summary>
    public class GraphApiLogonsSettingsManager
    {
        private string _dirPath;

        /// <summary>
        /// Each field is built with a different string argument; the load and save methods for a
        /// type both use its field.
        /// </summary>
        private readonly ISettingsStorage<GraphApiLogonsCollectionSettings> _settings =
            new SynchronizedSettingsFileStorage<GraphApiLogonsCollectionSettings>(
                new SettingsFileBackupStorage<GraphApiLogonsCollectionSettings>(), "SettingsFile");

        private readonly ISettingsStorage<GraphApiLogonsVerifierSettings> _vsettings =
            new SynchronizedSettingsFileStorage<GraphApiLogonsVerifierSettings>(
                new SettingsFileBackupStorage<GraphApiLogonsVerifierSettings>(), "VerifierSettingsFile");

        private readonly ISettingsStorage<GraphApiLogonsVerifierHistory> _vhistory =
            new SynchronizedSettingsFileStorage<GraphApiLogonsVerifierHistory>(
                new SettingsFileBackupStorage<GraphApiLogonsVerifierHistory>(), "VerifierData");

        public GraphApiLogonsSettingsManager(string dirPath)
        {
            _dirPath = dirPath;
        }



        // Lost from the tree: the loads that mirror the saves below, from the same files.
        public GraphApiLogonsCollectionSettings LoadCollectionSettings()
        {
            return LoadGeneric(Path.Combine(_dirPath, "settings.dat"), _settings);
        }

        public GraphApiLogonsVerifierSettings LoadLongCollectionSettings()
        {
            return LoadGeneric(Path.Combine(_dirPath, "vsettings.dat"), _vsettings);
        }

        public GraphApiLogonsVerifierHistory LoadLongCollectionHistory()
        {
            // The history file has no extension and shares its name with the storage's string
            // argument.
            return LoadGeneric(Path.Combine(_dirPath, "VerifierData"), _vhistory);
        }

        public void Save(GraphApiLogonsCollectionSettings cfg)
        {
            SaveGeneric(cfg, _settings, Path.Combine(_dirPath, "settings.dat"));
        }

        public void Save(GraphApiLogonsVerifierSettings cfg)
        {
            SaveGeneric(cfg, _vsettings, Path.Combine(_dirPath, "vsettings.dat"));
        }

        public void Save(GraphApiLogonsVerifierHistory cfg)
        {
            SaveGeneric(cfg, _vhistory, Path.Combine(_dirPath, "VerifierData"));
        }

        /// <summary>
        /// When TryLoad fails, the new T() defaults are returned and saved to the same path p, so
        /// the next load reads that file.
        /// </summary>
        private static T LoadGeneric<T>(string p, ISettingsStorage<T> s) where T : new()
        {
            if (!s.TryLoad(p, out T ret))
            {
                System.Diagnostics.Trace.TraceError("Verifier configuration not found in {0}, will be created by default", p);

                ret = new T();

                System.Diagnostics.Trace.TraceError("Created settings file {0}", ret.ToString());

                SaveGeneric(ret, s, p);
            }

            return ret;
        }

        private static void SaveGeneric<T>(T cfg, ISettingsStorage<T> s, string p)
        {
            // A null object is silently ignored, leaving any existing file unchanged.
            if (cfg == null)
            {
                return;
            }

            s.Save(p, cfg);
        }
    }
}
