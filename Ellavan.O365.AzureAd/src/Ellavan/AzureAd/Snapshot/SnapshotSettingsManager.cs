// Lost from the tree; written from its callers (StorageFactory, SnapshotUsageHistory): it keeps the
// SnapshotSettings of the last snapshot read in a file of the given folder, in the binary form that
// SnapshotSettings is written for. The file's name is not in the tree; it is a name of its own here.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Ellavan.AzureAd.Snapshot
{
    public class SnapshotSettingsManager
    {
        private const string TempFileName = "SnapshotSettings.tmp";

        private readonly string filePath;

        public SnapshotSettingsManager(string directory)
        {
            this.filePath = Path.Combine(directory, TempFileName);
        }

        public void SerializeTempFile(SnapshotSettings settings)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(this.filePath));
            using (var stream = File.Create(this.filePath))
            {
                new BinaryFormatter().Serialize(stream, settings);
            }
        }

        /// <summary>Null when there is no file yet or it cannot be read.</summary>
        public SnapshotSettings DeserializeTempFile()
        {
            if (!File.Exists(this.filePath))
                return null;
            try
            {
                using (var stream = File.OpenRead(this.filePath))
                {
                    return new BinaryFormatter().Deserialize(stream) as SnapshotSettings;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Snapshot settings could not be read from " + this.filePath + ": " + ex);
                return null;
            }
        }
    }
}
