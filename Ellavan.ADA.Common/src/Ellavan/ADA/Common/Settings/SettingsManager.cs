/*
 * Loads and saves one settings object of type T at a fixed path, and keeps it in Settings between
 * calls. Until Load runs, Settings is default(T), so for a reference type Save returns without
 * touching disk. When the file is absent, Load falls back to a fresh T but does not create the
 * file.
 */
using System.IO;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.ADA.Common.IO.Serialization;

namespace Ellavan.ADA.Common.Settings
{
    public class SettingsManager<T> where T: new()
    {
        private string path;
        private T settings;

        public SettingsManager(string path)
        {
            this.path = path;
        }

        public void Load()
        {
            ThrowHelper.ThrowIfNull(path, "Path");

            if (File.Exists(path))
            {
                // Reading goes through LegacyDumpBinarySerializer, while Save writes with
                // BinarySerializer.
                using (global::Ellavan.Common.Services.IO.SerializableObjectStorage<T> storage = new global::Ellavan.Common.Services.IO.SerializableObjectStorage<T>(path,
                    new LegacyDumpBinarySerializer<T>()))
                {
                    Settings = storage.Read();
                }
            }
            else
            {
                Settings = new T();
            }
        }
        public void Save()
        {
            ThrowHelper.ThrowIfNull(path, "Path");
            if (Settings == null)
                return;

            // The parent folder is created first, so a first Save into a new location can open its
            // file.
            FileHelper.CreateDirectoryIfNotExists(Path.GetDirectoryName(path));

            using (global::Ellavan.Common.Services.IO.SerializableObjectStorage<T> storage = new global::Ellavan.Common.Services.IO.SerializableObjectStorage<T>(path, new BinarySerializer<T>()))
            {
                storage.Write(Settings);
            }
        }

        public T Settings
        {
            get { return settings; }
            private set { settings = value; }
        }

    }
}
