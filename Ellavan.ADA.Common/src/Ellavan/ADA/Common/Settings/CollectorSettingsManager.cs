/*
 * Persists CollectorSettings to one file in the real-time directory, converting them to TempFile
 * and writing through a backup-aware storage. Reads and writes are serialized across processes by
 * a named wait handle derived from the file path, so every manager pointed at the same directory
 * locks the same handle. Saving merges with what is already stored, so no timestamp moves
 * backwards, whichever process saved last.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Security;
using Ellavan.Common.Services.Threading;
using Ellavan.ADA.Common.IO.Serialization;

namespace Ellavan.ADA.Common.Settings
{
    public class CollectorSettingsManager
    {
        /// <summary>
        /// Binary deserialization goes through a binder for the TempFile type. Files are opened
        /// with FileShare.Read, so other readers are not shut out while this one has the file open.
        /// </summary>
        private readonly SettingsFileBackupStorage<TempFile> backupStorage = new SettingsFileBackupStorage<TempFile>(new SettingsFileStorage<TempFile>(new BinarySerializer<TempFile>(new ADCRDeserializationBinder()), FileShare.Read));
        
        private readonly string settingsFilePath;
        private readonly Mutex settingsMutex;
        private readonly string globalWaitHandleName;

        public CollectorSettingsManager(string realTimeDirectory)
        {
            settingsFilePath = Path.Combine(realTimeDirectory, Properties.Resources.CollectorSettingsFileName);
            // Hashing the full path with SHA-1 gives a fixed-length token for the handle name, and
            // the same path always yields the same name. The mutex is created so that any account
            // may open it.
            globalWaitHandleName = SynchronizationHelper.CreateGlobalWaitHandleName(Hash.CreateSHA1Hash(settingsFilePath));
            settingsMutex = SynchronizationHelper.CreateAllowEveryoneMutex(globalWaitHandleName);
        }

        public CollectorSettings LoadCollectorSettings()
        {
            Trace.TraceInformation("Loading Collector settings");
            // Acquiring the mutex before the try means the finally releases only a mutex this
            // thread holds.
            SynchronizationHelper.WaitOneAbandonSafe(settingsMutex);

            try
            {
                // When the storage cannot load the file, default settings are written so the next
                // load finds a file, and those defaults are returned directly.
                if (!backupStorage.TryLoad(settingsFilePath, out var _tmpfile))
                {
                    var collectorSettings = CollectorSettings.CreateDefaultCollectorSettings();
                    var tmpfile = CollectorSettingsConverter.ConvertCollectorSettingsToTempFile(collectorSettings, this.settingsFilePath);
                    backupStorage.Save(settingsFilePath, tmpfile);
                    return collectorSettings;
                }

                return CollectorSettingsConverter.ConvertTempFileToCollectorSettings(_tmpfile);
            }
            finally
            {
                settingsMutex.ReleaseMutex();
                Trace.TraceInformation("Loading Collector settings finished");
            }
        }

        /// <summary>
        /// Runs under the same named handle as LoadCollectorSettings. The merge changes the
        /// settings object passed in, so after the call the caller holds the timestamps that were
        /// written.
        /// </summary>
        public void SaveCollectorSettings(CollectorSettings settings)
        {
            Trace.TraceInformation("Saving Collector settings");

            SynchronizationHelper.SynchronousRun(()=> {
                if (backupStorage.TryLoad(settingsFilePath, out TempFile currentTmpfile))
                {
                    CollectorSettings currentSettings = CollectorSettingsConverter.ConvertTempFileToCollectorSettings(currentTmpfile);

                    Trace.TraceInformation("Merging settings for collector sessions {0} (saved in storage) and {1} (current one).", settings.Session, currentSettings.Session);

                    // We need to use the most recent timestamp - no matter which settings we use
                    // as base. #93329
                    MergeSettings(
                        currentSettings, settings);
                }
                
                // Written whether or not a stored file existed. The saved-file lists come only
                // from the caller's settings, since MergeSettings leaves them untouched.
                backupStorage.Save(settingsFilePath, CollectorSettingsConverter.ConvertCollectorSettingsToTempFile(settings, settingsFilePath));

            }, globalWaitHandleName, false);
            
            Trace.TraceInformation("Collector settings successfully saved");
        }

        /// <summary>
        /// Copies each of the four timestamps from storage into memory only when the stored one is
        /// later, so each written value is the later of the two. For example, a stored
        /// LastProcessedNativeDump of 11:00 replaces an in-memory 10:00, while an in-memory 12:00
        /// is kept.
        /// </summary>
        private static void MergeSettings(CollectorSettings storageSettings, CollectorSettings memorySettings)
        {
            Trace.TraceInformation("Trying to update in-memory settings with the ones from the storage");

            if (memorySettings.LastFullDataCollectionTime < storageSettings.LastFullDataCollectionTime)
            {
                Trace.TraceInformation($"Got LastFullDataCollectionTime = {storageSettings.LastFullDataCollectionTime}");
                memorySettings.LastFullDataCollectionTime = storageSettings.LastFullDataCollectionTime;
            }

            if (memorySettings.TimeOfSnapshot < storageSettings.TimeOfSnapshot)
            {
                Trace.TraceInformation($"Got TimeOfSnapshot = {storageSettings.TimeOfSnapshot}");
                memorySettings.TimeOfSnapshot = storageSettings.TimeOfSnapshot;
            }

            if (memorySettings.LastProcessedNativeDump < storageSettings.LastProcessedNativeDump)
            {
                Trace.TraceInformation($"Got LastProcessedNativeDump = {storageSettings.LastProcessedNativeDump}");
                memorySettings.LastProcessedNativeDump = storageSettings.LastProcessedNativeDump;
            }

            if (memorySettings.Session < storageSettings.Session)
            {
                Trace.TraceInformation($"Got LastCollectorSession = {storageSettings.Session}");
                memorySettings.Session = storageSettings.Session;
            }
        }
    }
}
