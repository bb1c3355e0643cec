/*
 * Loads the Azure AD collector settings for a managed object from one of two folders, in a fixed
 * order. The managed object's base folder is tried first, then the module folder. If neither
 * yields settings, a default instance is built and written to the module folder. Each read or
 * write builds a new XML-backed SerializableObjectStorage wrapped in SynchronizedObjectStorage
 * under a fixed name. Other processes using the same name share access to the file.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.AuditCoreHelpers.SettingsModel;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureAd
{
    public class AzureAdCollectorSettingsManager
    {
        /// <summary>
        /// The base-path file acts as an override and wins over the module file. Defaults are
        /// created only when both loads return false. Saving the defaults to the module path lets
        /// the next call load them from there, and no override file is created. The mapper may be
        /// null, as the two-argument overload passes.
        /// </summary>
        public static AzureAdCollectorSettings GetSettings(Guid managedObjectId, string shortTermArchivePath, IScopeRepositoryMapper mapper)
        {
            var pathManager = new RepositoryPathManager(managedObjectId, shortTermArchivePath, mapper);
            var localOverrideStorage = new AzureAdCollectorSettingsStorage(pathManager.GetBaseManagedObjectPath());
            if (localOverrideStorage.TryLoad(out var settings))
            {
                return settings;
            }

            var storage = new AzureAdCollectorSettingsStorage(pathManager.GetModulePath());
            if (storage.TryLoad(out settings))
            {
                return settings;
            }

            Trace.TraceInformation("Settings file not found or broken, using defaults.");
            settings = new AzureAdCollectorSettings();
            storage.Save(settings);
            return settings;
        }

        /// <summary>
        /// Same lookup as the three-argument overload, with a null mapper passed to
        /// RepositoryPathManager.
        /// </summary>
        public static AzureAdCollectorSettings GetSettings(Guid managedObjectId, string shortTermArchivePath)
        {
            return GetSettings(managedObjectId, shortTermArchivePath, null);
        }
    }

    internal class AzureAdCollectorSettingsStorage
    {
        private readonly string _settingsDirectory;

        public AzureAdCollectorSettingsStorage(string settingsDirectory)
        {
            // Null or empty paths are rejected here, so Path.Combine in TryLoad and Save never
            // receives a null directory.
            if (string.IsNullOrEmpty(settingsDirectory))
            {
                throw new ArgumentException("Settings directory path must not be empty", nameof(settingsDirectory));
            }

            _settingsDirectory = settingsDirectory;
        }

        public bool TryLoad(out AzureAdCollectorSettings settings)
        {
            string settingsFilePath = default;
            settings = null;

            try
            {
                Trace.TraceInformation("Loading settings for AzureAD collector from {0}", _settingsDirectory ?? string.Empty);
                settingsFilePath = Path.Combine(_settingsDirectory, "AzureAdCollector.SettingsFile.Name");
                // A zero-length file counts the same as a missing one: the method returns false
                // without deserializing.
                if (!File.Exists(settingsFilePath) || new FileInfo(settingsFilePath).Length == 0)
                {
                    Trace.TraceInformation("Cannot find settings override file {0} in storage", settingsFilePath ?? string.Empty);
                    return false;
                }

                using (var storage = CreateSynchronizedSettingsStorage(settingsFilePath))
                {
                    settings = storage.Read();
                }

                Trace.TraceInformation("Settings for AzureAD collector loaded from file {0}: {1}", _settingsDirectory ?? string.Empty, settings);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including unreadable XML, is logged and returned as false with
                // settings left null. This lets GetSettings fall through to the next location
                // instead of throwing.
                Trace.TraceError("Failed to load settings for AzureAD collector from file {0}: {1}", _settingsDirectory ?? string.Empty, ex.ToString());
                return false;
            }
        }

        public void Save(AzureAdCollectorSettings settings)
        {
            // Null input is ignored. Write errors are not caught here and propagate to the caller.
            if (settings == null)
            {
                return;
            }

            var settingsFilePath = Path.Combine(_settingsDirectory, "AzureAdCollector.SettingsFile.Name");
            Trace.TraceInformation("Saving settings for AzureAD collector to {0}: {1}", settingsFilePath ?? string.Empty, settings);
            using (var storage = CreateSynchronizedSettingsStorage(settingsFilePath))
            {
                storage.Write(settings);
            }
        }

        private SynchronizedObjectStorage<AzureAdCollectorSettings> CreateSynchronizedSettingsStorage(string settingsFilePath)
        {
            // Each call builds a fresh storage object, which the caller's using block disposes
            // after its single Read or Write.
            var storage = new SynchronizedObjectStorage<AzureAdCollectorSettings>(new SerializableObjectStorage<AzureAdCollectorSettings>(settingsFilePath, new XmlObjectSerializer<AzureAdCollectorSettings>()), "AzureAdCollector.Settings.Mutex.Name");
            return storage;
        }
    }
}
