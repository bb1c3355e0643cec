/*
 * Reads and writes one settings object of type T in a file through SerializableObjectStorage, with
 * a serializer and read-sharing mode fixed per instance. The defaults, an XML serializer and
 * FileShare.Read, are static fields set once per closed generic type. TryLoad reports failure
 * instead of throwing, while Save throws on a bad path.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.Common.Services.IO;

namespace Ellavan.Auditing.Services
{
    public class SettingsFileStorage<T> : ISettingsStorage<T> where T : new()
    {
        public static readonly ISerializer<T> DefaultSerializer;
        public static readonly FileShare DefaultFileShareOnRead;
        private readonly ISerializer<T> _serializer;
        private readonly FileShare _fileShareOnRead;

        public SettingsFileStorage()
            : this(DefaultSerializer, DefaultFileShareOnRead)
        {
        }

        /// <summary>
        /// The default serializer with the given read sharing (006, 011 and 024 read with ReadWrite).
        /// </summary>
        public SettingsFileStorage(FileShare fileShareOnRead)
            : this(DefaultSerializer, fileShareOnRead)
        {
        }

        /// <summary>
        /// The given serializer with the default read sharing (102's JSON metadata file).
        /// </summary>
        public SettingsFileStorage(ISerializer<T> serializer)
            : this(serializer, DefaultFileShareOnRead)
        {
        }

        public SettingsFileStorage(ISerializer<T> serializer, FileShare fileShareOnRead)
        {
            _serializer = serializer;
            _fileShareOnRead = fileShareOnRead;
        }

        /// <summary>
        /// Runs before any static field is read for this T, so the constructors that chain to the
        /// defaults always see them set.
        /// </summary>
        static SettingsFileStorage()
        {
            DefaultSerializer = new XmlObjectSerializer<T>();
            DefaultFileShareOnRead = FileShare.Read;
        }

        public bool TryLoad(string filePath, out T settings)
        {
            settings = default;
            try
            {
                // Thrown inside the try, so the catch logs it and an empty path turns into false
                // instead of reaching the caller.
                if (string.IsNullOrEmpty(filePath))
                {
                    throw new ArgumentException("filePath.", nameof(filePath));
                }

                // A missing file and a zero-length file both mean nothing to load: the method
                // returns false without trying to deserialize.
                if (!File.Exists(filePath) || new FileInfo(filePath).Length == 0)
                {
                    Trace.TraceInformation("Empty settings configuration file: {0}", filePath ?? string.Empty);
                    return false;
                }

                using (var store = CreateStorage(filePath))
                {
                    settings = store.Read();
                }

                Trace.TraceInformation("SettingsFileStorage<{0}>: read {1} configuration from Settings in RAW format:{2}",
                    typeof(T).Name, (filePath ?? string.Empty), settings.ToString());

                return true;
            }
            catch (Exception ex)
            {
                // Every exception, including deserialization errors, is logged and swallowed, so
                // callers see only false.
                Trace.TraceError("Failed to load settings configuration from {0}:{1}", filePath ?? string.Empty, ex.ToString());
            }

            return false;
        }

        public void Save(string filePath, T settings)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("filePath.", nameof(filePath));
            }

            // A null settings object is not written, so the file keeps its previous content.
            if (settings == null)
            {
                return;
            }

            Trace.TraceInformation(string.Format("Saving settings as data string {0} in {1}", settings, (filePath ?? string.Empty)));

            using (var store = CreateStorage(filePath))
            {
                store.Write(settings);
            }
        }
        private SerializableObjectStorage<T> CreateStorage(string path) => new SerializableObjectStorage<T>(path, _serializer, _fileShareOnRead);
    }
}
