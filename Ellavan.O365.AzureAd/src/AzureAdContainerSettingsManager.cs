/*
 * Loads container-level settings from a fixed file name under the container's base path. When that
 * file is missing, empty or unreadable, defaults are built, with IncludeOrigination true. Those
 * defaults are written to the same file and returned. Unlike the collector settings, there is only
 * one location and no override. The storage is a plain SerializableObjectStorage with an XML
 * serializer and no SynchronizedObjectStorage wrapper. Load failures become false; save failures
 * propagate.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureAd
{
    class AzureAdContainerSettingsManager
    {
        /// <summary>
        /// A broken file fails TryLoad and is then overwritten by Save with the defaults, so later
        /// calls read the defaults from disk.
        /// </summary>
        public static AzureAdContainerSettings GetSettings(Guid managedObjectId, string shortTermArchivePath)
        {
            var pathManager = new RepositoryContainerPathManager(managedObjectId, shortTermArchivePath);
            var storage = new AzureAdContainerSettingsStorage(pathManager.GetBaseContainerPath());
            if (storage.TryLoad(out var settings))
            {
                return settings;
            }

            Trace.TraceInformation("Container Settings file not found or broken, using defaults.");
            settings = new AzureAdContainerSettings();
            storage.Save(settings);
            return settings;
        }
    }

    class AzureAdContainerSettingsStorage
    {
        private readonly string _settingsDirectory;

        public AzureAdContainerSettingsStorage(string settingsDirectory)
        {
            // Null or empty directories are rejected up front, so later Path.Combine calls always
            // get a real directory.
            if (string.IsNullOrEmpty(settingsDirectory))
            {
                throw new ArgumentException("Settings directory path must not be empty", nameof(settingsDirectory));
            }

            _settingsDirectory = settingsDirectory;
        }

        public bool TryLoad(out AzureAdContainerSettings settings)
        {
            string settingsFilePath = default;
            settings = null;

            try
            {
                Trace.TraceInformation("Loading settings for AzureAD collector from {0}", _settingsDirectory ?? string.Empty);
                settingsFilePath = Path.Combine(_settingsDirectory, "AzureAdCollector.ContainerFile.Name");
                // An empty file is handled like a missing one, so a zero-byte file leads to
                // defaults being saved over it.
                if (!File.Exists(settingsFilePath) || new FileInfo(settingsFilePath).Length == 0)
                {
                    Trace.TraceInformation("Cannot find settings override file {0} in storage", settingsFilePath ?? string.Empty);
                    return false;
                }

                using (var storage = CreateSettingsStorage(settingsFilePath))
                {
                    settings = storage.Read();
                }

                Trace.TraceInformation("Settings for AzureAD collector loaded from file {0}: {1}", _settingsDirectory ?? string.Empty, settings);
                return true;
            }
            catch (Exception ex)
            {
                // Deserialization or IO errors are traced and reported as false, leaving settings
                // null.
                Trace.TraceError("Failed to load settings for AzureAD collector from file {0}: {1}", _settingsDirectory ?? string.Empty, ex.ToString());
                return false;
            }
        }

        public void Save(AzureAdContainerSettings settings)
        {
            // Null is ignored silently. Exceptions from Write are not caught.
            if (settings == null)
            {
                return;
            }

            var settingsFilePath = Path.Combine(_settingsDirectory, "AzureAdCollector.ContainerFile.Name");
            Trace.TraceInformation("Saving Settings for AzureAD collector to {0}: {1}", settingsFilePath ?? string.Empty, settings);
            using (var storage = CreateSettingsStorage(settingsFilePath))
            {
                storage.Write(settings);
            }
        }

        /// <summary>
        /// Only the file path and the XML serializer are involved here, with no
        /// SynchronizedObjectStorage layer.
        /// </summary>
        private SerializableObjectStorage<AzureAdContainerSettings> CreateSettingsStorage(string settingsFilePath)
        {
            var storage = new SerializableObjectStorage<AzureAdContainerSettings>(settingsFilePath, new XmlObjectSerializer<AzureAdContainerSettings>());
            return storage;
        }
    }
}
