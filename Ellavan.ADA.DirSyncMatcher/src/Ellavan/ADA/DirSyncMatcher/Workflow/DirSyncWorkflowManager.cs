/*
 * Builds the workflow for one DirSync collection run and supplies its steps. The constructor opens
 * the repository and loads collector settings and DirSync polling settings once. CreateWorkflow
 * then queues an optional snapshot item, a collection item and a cleanup item for old native
 * dumps, plus status and retention items when a service records file name was given. The
 * collection item feeds each polled batch to the subclass's change processor and writes non-empty
 * batches to a timestamped native dump. The snapshot item stores its new time in the shared
 * collectorSettings, which the collection item reads when it runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangesProcessors;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.DirSyncMatcher.ChangesServices;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Time;
using Resources = Ellavan.ADA.Common.Resources;

namespace Ellavan.ADA.DirSyncMatcher.Workflow
{
    public abstract class DirSyncWorkflowManager
    {
        protected ActiveDirectoryCommonSettings settings;
        protected readonly Repository repository;
        protected ILogger logger;

        private AuditSystemDirSyncCollectSettings auditSystemDirSyncCollectSettings;     

        private CollectorSettingsManager collectorSettingsManager;
        private CollectorSettings collectorSettings;
        private DirSyncDataCollectionSettings dirSyncDataCollectionSettings;

        /// <summary>
        /// Set from the constructor's errorFileName; when it is null or empty, CreateWorkflow adds
        /// neither the status item nor the retention item.
        /// </summary>
        private string ServiceRecordsFileName { get; }

        protected DirSyncWorkflowManager(ActiveDirectoryCommonSettings settings, AuditSystemDirSyncCollectSettings auditSystemDirSyncCollectSettings, ILogger logger, string errorFileName = null)
        {
            this.settings = settings;

            SetAuditSystemDirSyncCollectSettings(auditSystemDirSyncCollectSettings);

            this.logger = logger;
            ServiceRecordsFileName = errorFileName;

            // Created before the two settings loads below, because both read their directories
            // from this repository.
            repository = RepositoryFactory.CreateStaRepository(settings.CommonSettings.AuditArchive, settings.ScopeSettings);
            collectorSettingsManager = new CollectorSettingsManager(repository.RealTimeDirectory);
            // Loaded once per manager; the snapshot item changes and saves this same instance, and
            // the collection item reads its TimeOfSnapshot at run time.
            collectorSettings = collectorSettingsManager.LoadCollectorSettings();

            // Runs after the repository exists because LoadDirSyncSettings builds its path from
            // repository.Common.SettingsDirectory.
            dirSyncDataCollectionSettings = LoadDirSyncSettings();
        }

        private AuditSystemDirSyncCollectSettings AuditSystemDirSyncCollectSettings => auditSystemDirSyncCollectSettings;

        private void SetAuditSystemDirSyncCollectSettings(AuditSystemDirSyncCollectSettings value)
        {
            auditSystemDirSyncCollectSettings = value;
        }

        /// <summary>
        /// Subclasses supply the processor that receives every polled batch, bound to the storage
        /// opened for that collection run.
        /// </summary>
        protected abstract INativeChangeProcessor GetNativeChangeProcessor(IObjectPropertiesStorage storage);
        /// <summary>
        /// Subclasses supply the LDAP filter handed to DirectorySyncCollector.
        /// </summary>
        protected abstract string GetLdapFilter();

        /// <summary>
        /// Items are added in fixed order: snapshot when needed, collection, dump cleanup, then
        /// status and retention only when a service records file name is set.
        /// </summary>
        public IWorkflow CreateWorkflow()
        {
            var workflow = new Ellavan.Auditing.Workflow.Workflow(true);

            // DateTime.MinValue marks that no snapshot time has ever been recorded.
            if (collectorSettings.TimeOfSnapshot == DateTime.MinValue)
            {
                // no snapshots at all
                Trace.TraceInformation("Creating a new snapshot because the write time of the existing snapshot is MinValue. That means that there are no snapshots.");
                workflow.AddWorkItem(GetSnapshotWorkItem());
            }
            else
            {
                var snapshotInformationManager = new SnapshotInformationManager(repository.BaseDirectory, ADSnapshot.GetSnapshotFileExt(), SnapshotType.ADActive, false);
                var snapshotInformation = snapshotInformationManager.Find(collectorSettings.TimeOfSnapshot);
                // A recorded time with no matching snapshot on disk also leads to a new snapshot
                // being taken.
                if (snapshotInformation == null)
                {
                    // no snapshot with specified time
                    Trace.TraceInformation($"Creating a new snapshot because the snapshot with write time {collectorSettings.TimeOfSnapshot} cannot be found. That means that someone has deleted it.");
                    workflow.AddWorkItem(GetSnapshotWorkItem());
                }
                else
                {
                    // use existing directory dump
                    Trace.TraceInformation($"The snapshot with {collectorSettings.TimeOfSnapshot} time will be used");
                }
            }

            workflow.AddWorkItem(GetCollectChangesAndSaveInDumpWorkItem());

            // The cutoff is fixed when the workflow is built, not when the cleanup item runs;
            // AddMonths clamps the day to the end of a shorter month.
            var cleanTime = DateTime.UtcNow.AddMonths(-1);
            workflow.AddWorkItem(GetCleanTask(cleanTime));
            if (!string.IsNullOrEmpty(ServiceRecordsFileName))
            {
                // The logger given to the constructor must also implement ILoggerReader, otherwise
                // this explicit cast throws while the workflow is being built.
                var revertConfigurationTask = StatusActionFactory.CreateStatusWorkItem((ILoggerReader)logger, ServiceRecordsFileName, settings.ScopeSettings.Name, ChangeProviderType.DirSync);
                workflow.AddWorkItem(revertConfigurationTask);
                var serviceRecordsRetentionWorkItem = ServiceRecordsRetentionFactory.CreateWorkItem(settings, repository.ServiceRecordsDirectory, Resources.UntranslatableRes.ServiceRecordsFileDirsync);
                workflow.AddWorkItem(serviceRecordsRetentionWorkItem);
            }

            return workflow;
        }

        /// <summary>
        /// Only a shared snapshot result that is non-null and has a real time updates and persists
        /// collectorSettings, so an empty result leaves the recorded snapshot time unchanged.
        /// </summary>
        private IWorkItem GetSnapshotWorkItem()
        {
            var snapshotDataProvider = new SnapshotInformationManager(repository.BaseDirectory, ADSnapshot.GetSnapshotFileExt(), SnapshotType.ADActive, false);
            return new ActionWorkItem(() =>
            {
                // ReSharper disable once UnusedVariable - the result of the operation is stored in SharedData object - Singleton 
                var snapshotInformation = ProviderSnapshotCollector.CollectActiveDirectorySnapshot(settings.TaskInfo, snapshotDataProvider);
                if (Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation != null && Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot != DateTime.MinValue)
                {
                    collectorSettings.TimeOfSnapshot = Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation.TimeOfSnapshot;
                    collectorSettingsManager.SaveCollectorSettings(collectorSettings);
                }
            });
        }

        /// <summary>
        /// Any exception during cleanup is traced and recorded as an error service record, and is
        /// not rethrown out of the item.
        /// </summary>
        private IWorkItem GetCleanTask(DateTime cleanTime)
        {
            return new ActionWorkItem(() =>
            {
                try
                {
                    Trace.TraceInformation("Before cleaning. Dumps count {0}", cleanTime);
                    // Get native changes dumps
                    var dumpStorageReader = DefaultDumpsStorageFactory<ADChangeElem>.GetDumpsFileInfoProvider(repository.NativeChangesDirectory, DateTime.MinValue, DateTime.MaxValue);
                    var nativeChangeDumps = dumpStorageReader.GetDumps();
                    // remove all dumps that are older than the clean time
                    foreach (var dump in nativeChangeDumps)
                    {
                        // The comparison is strict, so a dump stamped exactly at the cutoff is
                        // kept.
                        if (dump.FileTime < cleanTime)
                        {
                            FileHelper.DeleteFileSafe(dump.FilePath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Failed to clean dumps:\r\n{0}", ex);
                    logger.LogRecord(new ServiceRecord("Failed to display additional details: " + ex.Message, settings.ScopeSettings.Name, Status.Error,
                        ChangeProviderType.ActiveDirectory.ToString()));
                }
            });
        }

        private IWorkItem GetCollectChangesAndSaveInDumpWorkItem()
        {
            return new ActionWorkItem(CollectChangesAndSaveInDump);
        }

        /// <summary>
        /// When the file cannot be loaded, defaults are used and written back so a later run finds
        /// a file; a failed write is only traced.
        /// </summary>
        private DirSyncDataCollectionSettings LoadDirSyncSettings()
        {
            const string fileName = "ScopeSettings.dirsyncsettings.xml";
            var settingsFileStorage = new SettingsFileStorage<DirSyncDataCollectionSettings>();
            var dirSyncSettingsPath = Path.Combine(repository.Common.SettingsDirectory, fileName);

            if (!settingsFileStorage.TryLoad(dirSyncSettingsPath, out var loadedSettings))
            {
                loadedSettings = new DirSyncDataCollectionSettings();
                SaveDirSyncSettings(loadedSettings);
            }

            return loadedSettings;
        }

        private void SaveDirSyncSettings(DirSyncDataCollectionSettings settings)
        {
            // Starts empty so that the warning below still has a value to format when Path.Combine
            // throws before the assignment.
            string fileName = string.Empty;

            try
            {
                const string settingsFileName = "ScopeSettings.dirsyncsettings.xml";
                var settingsFileStorage = new SettingsFileStorage<DirSyncDataCollectionSettings>();
                fileName = Path.Combine(repository.Common.SettingsDirectory, settingsFileName);
                settingsFileStorage.Save(fileName, settings);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Failed trying to save DirSync settings in file {0}:\r\n{1}", fileName, ex);
            }
        }

        /// <summary>
        /// Any failure in setting up or running the collection is traced, logged as a service
        /// record and rethrown as WorkItemException, and the storage is disposed in every case.
        /// </summary>
        private void CollectChangesAndSaveInDump()
        {
            RealTimeStorage storage = null;
            try
            {
                var adChangeConnector = new DirectorySyncCollector(settings, AuditSystemDirSyncCollectSettings, GetLdapFilter());
                // The storage is keyed to the recorded snapshot time, which a snapshot item
                // earlier in the same workflow may have just updated.
                storage = new RealTimeStorage(settings.ScopeSettings.Name, repository, collectorSettings.TimeOfSnapshot);

                var nativeChangeProcessor = GetNativeChangeProcessor(storage);

                // For example, a setting of 300 gives a five-minute timeout, which is passed to
                // CollectChanges.
                var timeout = TimeSpan.FromSeconds(dirSyncDataCollectionSettings.ForceQuitPollingChangesAfterSeconds);

                adChangeConnector.CollectChanges(changes =>
                {
                    Trace.TraceInformation("Changes to process: {0}", changes.Count());
                    // The batch is copied into one list that both the processor and the dump
                    // writer use, so the dump holds whatever the processor left in it.
                    var changeCopy = new List<ADChangeElem>();
                    try
                    {
                        changeCopy.AddRange(changes);

                        nativeChangeProcessor.ProcessChanges(changeCopy);

                        var message = string.Format(Resources.EllavanLoggingRecords.ProcessedChangesCount, changeCopy.Count);
                        Trace.TraceInformation(message);
                    }
                    catch (Exception exception)
                    {
                        // Processing errors are swallowed here, so whatever reached changeCopy is
                        // still dumped below.
                        Trace.TraceError("Failed to close analyzer and event collector logs\r\n{0}", exception);
                    }

                    // An empty batch writes no dump file.
                    if (changeCopy.Any())
                    {
                        // A single UTC timestamp is used for both the trace line and the dump
                        // written by WriteItems.
                        var now = DateTime.UtcNow;
                        Trace.TraceInformation("Storing changes in native dump " + DateTimeFunctions.DateTimeToUnderscoreString(now));
                        if (TraceHelper.TraceLevel >= Ellavan.Common.Services.RichTraceLevel.Debug)
                            changeCopy.ForEach(change => TraceHelper.TraceVerbose(change.ToString()));
                        var dumpWriter = NativeDumpsReaderWriterFactory.CreateDumpsWriter(repository.NativeChangesDirectory);
                        dumpWriter.WriteItems(changeCopy, now);
                    }
                },
                timeout);
            }
            catch (Exception ex)
            {
                Trace.TraceError(Resources.EllavanLoggingRecords.FailedCollectAdChangesWithMessage, ex);
                logger.LogRecord(new ServiceRecord(
                    string.Format(Resources.EllavanLoggingRecords.FailedCollectAdChangesWithMessage, ex.Message),
                    settings.ScopeSettings.Name,
                    Status.Error,
                    ChangeProviderType.ActiveDirectory.ToString()));
                // Rethrown so the workflow sees the failure, with the original exception kept as
                // the inner exception.
                throw new WorkItemException(
                    string.Format(Resources.EllavanLoggingRecords.FailedCollectAdChangesWithMessage, ex.Message),
                    Resources.UntranslatableRes.ErrorsRegistry_AutoSolve,
                    ex);
            }
            finally
            {
                // Still null when the collector or the storage threw before being assigned.
                storage?.Dispose();
            }
        }
    }
}
