/*
 * Persists StatisticSenderSettings as StatisticSenderSettings.bin.xml in a given directory,
 * through synchronized file storage backed by backup storage. Load falls back to a fresh default
 * object and traces a warning when the file cannot be loaded.
 */
using System.Diagnostics;
using System.IO;
using Ellavan.Auditing.Services;

namespace Ellavan.Auditing.Workflow
{
    public class StatisticSenderSettingsManager
    {
        private readonly ISettingsStorage<StatisticSenderSettings> storage = new SynchronizedSettingsFileStorage<StatisticSenderSettings>(new SettingsFileBackupStorage<StatisticSenderSettings>(), "StatisticSenderSettings");
        private readonly string fileName;

        public StatisticSenderSettingsManager(string directory)
        {
            fileName = Path.Combine(directory, "StatisticSenderSettings.bin.xml");
        }

        public StatisticSenderSettings Load()
        {
            if (!storage.TryLoad(fileName, out StatisticSenderSettings result))
            {
                // The replacement object starts with LastSendTime at DateTime.MinValue.
                Trace.TraceWarning("Loading of the Event Log Persister Settings '{0}' failed. New empty settings object will be used.", fileName);
                result = new StatisticSenderSettings();
                Trace.TraceInformation("Event Log Persister has been disposed.{0}", result.ToString());
            }
            return result;
        }

        public void Save(StatisticSenderSettings settings)
        {
            // A null settings object is ignored, so the file keeps its previous contents.
            if (settings == null) return;
            storage.Save(fileName, settings);
        }
    }
}
