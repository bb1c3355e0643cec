/*
 * Saves and loads a single update timestamp as UploadCache.xml under a given folder, through a
 * backup-capable settings file storage.
 */
using System;
using System.IO;

using Ellavan.Auditing.Services;

namespace Ellavan.ADA.AicIntegration
{
    public class UploadCacheSettings
    {
        private DateTime updateTime;

        public DateTime UpdateTime
        {
            get => updateTime;

            set => updateTime = value;
        }

        public override string ToString()
        {
            // The text is only for display and tracing; the XML file holds the stored form.
            string result = string.Format(@"UploadCacheSettings( UpdateTime: ""{0}"" )", UpdateTime);

            return result;
        }
    }

    internal class UploadCacheSettingsManager
    {
        private readonly ISettingsStorage<UploadCacheSettings> settingsStorage =
            new SettingsFileBackupStorage<UploadCacheSettings>();

        private string filePath;

        public UploadCacheSettingsManager(string path)
        {
            // The file name is fixed, so every manager given the same folder reads and writes the
            // same file.
            FilePath = Path.Combine(path, "UploadCache.xml");
        }

        public string FilePath
        {
            get => filePath;

            private set => filePath = value;
        }

        /// <summary>
        /// Whether a missing or damaged file returns false is up to the storage class.
        /// </summary>
        public bool TryLoad(out UploadCacheSettings settings)
        {
            return settingsStorage.TryLoad(FilePath, out settings);
        }

        public void Save(UploadCacheSettings settings)
        {
            settingsStorage.Save(FilePath, settings);
        }
    }
}
