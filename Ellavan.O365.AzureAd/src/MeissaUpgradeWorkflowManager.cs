/*
 * Decides whether a scope needs the Meissa upgrade and builds the workflow that performs it.
 * CheckMeissaUpgrade trusts stored upgrade metadata when it exists; otherwise it treats any
 * non-empty delta link as evidence of an earlier collection, and on a first run it simply records
 * the new version. CreateWorkflow chains three steps: a DiffQuery workflow created with the Meissa
 * version, a step that wipes the earlier delta links, real-time dumps and settings files, and then
 * a DiffQuery workflow with default settings. Both storage paths are derived once in the
 * constructor from the scope id and the short-term archive path.
 */
#region Usings

using System;
using System.Diagnostics;
using System.Collections.Generic;
using Ellavan.AuditCore.ConfigServer.AgentManager;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd.DiffQuery;
using Ellavan.O365.AzureAd.DiffQuery.Repository;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureAd.Upgrade;
using Ellavan.O365.AzureAd.Workflow;

#endregion

namespace Ellavan.O365.AzureAd
{
    /// <summary>
    ///     Represents Meissa workflow with meissa logic
    /// </summary>
    public class MeissaUpgradeWorkflowManager : IWorkflowFactory
    {
        private readonly AzureAdSettings _settings;
        private readonly AzureAdCollectorSettings _collectorSettings;
        private readonly ILogger _logger;
        /// <summary>
        /// Root under which the delta link storages, real-time dumps and collection settings files
        /// are found; these are what ClearPreviousVersionData resets.
        /// </summary>
        private readonly string _scopeManagedObjectPath;
        /// <summary>
        /// Root holding the upgrade metadata that CheckMeissaUpgrade reads and
        /// SaveMeissaVersionInformation writes.
        /// </summary>
        private readonly string _scopeBaseManagedObjectPath;

        /// <summary>
        ///     Defines current workflow manager for upgrade to Meissa version from all earlier version
        /// </summary>
        /// <param name="settings"> Azure settings </param>
        /// <param name="collectorSettings"> Azure collector settings </param>
        /// <param name="logger"> an instance of logger </param>
        public MeissaUpgradeWorkflowManager(AzureAdSettings settings,
            AzureAdCollectorSettings collectorSettings,
            ILogger logger)
        {
            _settings = settings;
            _collectorSettings = collectorSettings;
            _logger = logger;
            // Both path managers take the same scope id and archive path, so the data and the
            // metadata paths always belong to the same scope.
            var repositoryPathManager = new DiffQueryRepositoryPathManager(_settings.ScopeSettings.Id,
                _settings.CommonSettings.AuditArchive.ShortTermArchivePath);
            _scopeManagedObjectPath = repositoryPathManager.GetManagedObjectPath();
            var rtdbPathManager = new RepositoryPathManager(_settings.ScopeSettings.Id, 
                _settings.CommonSettings.AuditArchive.ShortTermArchivePath);
            _scopeBaseManagedObjectPath = rtdbPathManager.GetBaseManagedObjectPath();
        }
        /// <summary>
        /// Stored versions above 9.96 count as already upgraded; the 9.97 written by
        /// SaveMeissaVersionInformation passes that test, so once it is saved later checks return
        /// false.
        /// </summary>
        private static readonly double s_defaultVersion = 9.96;
        private static readonly double s_meissaVersion = 9.97;

        /// <summary>
        ///     Create workflow
        /// </summary>
        public IWorkflow CreateWorkflow()
        {
            // The composite runs its parts in the order given: the Meissa-version workflow, then
            // the clearing step, then the default workflow.
            var lazyWorkflowVirtualTable = new LazyWorkflow(new DiffQueryWorkflowManager(_settings,
                _collectorSettings,
                _logger, DiffQueryWorkflowVersion.Meissa));
            var clearPreviousVersionWorkItems = CreateWorkflowToClearPreviousData();
            var lazyWorkflowPhysicalTable =  new LazyWorkflow(new DiffQueryWorkflowManager(_settings,
                _collectorSettings,
                _logger));
            return new CompositeWorkflow(lazyWorkflowVirtualTable, clearPreviousVersionWorkItems,lazyWorkflowPhysicalTable);
        }

        /// <summary>
        /// Returns true when the scope holds data from an earlier version that must be upgraded,
        /// and false when it is already upgraded or has never collected.
        /// </summary>
        public bool CheckMeissaUpgrade()
        {
            var metadataManager = new UpgradeDataManager(_scopeBaseManagedObjectPath);
            // When metadata loads, its version alone decides the result and the delta links are
            // not read; for example, 9.5 gives true and 9.97 gives false.
            if (metadataManager.TryLoad(out var metadata))
            {
                if (metadata.Version > s_defaultVersion)
                {
                    Trace.TraceInformation(Lc.mg("MeissaUpgradeWorkflowManager.CheckMeissaUpgrade.1"));
                    return false;
                }

                Trace.TraceInformation(Lc.mg("MeissaUpgradeWorkflowManager.CheckMeissaUpgrade.0"));
                return true;
            }
            
            // Without metadata, a single non-empty delta link is enough to mark the scope as
            // previously collected; the loop stops at the first one.
            var isFirstRun = true;
            foreach (var deltaLinkStorage in GetDeltaLinkStorages())
            {
                var deltaLink = deltaLinkStorage.Load();
                if (!string.IsNullOrEmpty(deltaLink))
                {
                    isFirstRun = false;
                    break;
                }
            }

            Trace.TraceInformation(string.Format(Lc.mg("MeissaUpgradeWorkflowManager.CheckMeissaUpgrade.2"),isFirstRun));

            // A first run needs no upgrade; saving 9.97 here sends later calls through the
            // metadata branch.
            if (isFirstRun)
            {
                Trace.TraceInformation(Lc.mg("MeissaUpgradeWorkflowManager.CheckMeissaUpgrade.1"));
                SaveMeissaVersionInformation();
                return false;
            }

            Trace.TraceInformation(Lc.mg("MeissaUpgradeWorkflowManager.CheckMeissaUpgrade.0"));
            return true;
        }

        private void SaveMeissaVersionInformation()
        {
            var versionManager = new UpgradeDataManager(_scopeBaseManagedObjectPath);
            // The timestamp is taken in UTC.
            var upgradeInformation = new UpgradeData
            {
                Version = s_meissaVersion,
                UpgradeTimestamp = DateTime.UtcNow
            };
            versionManager.Save(upgradeInformation);
        }

        private IEnumerable<DeltaLinkStorage> GetDeltaLinkStorages()
        {
            var audit = _collectorSettings.DiffQueryCollectorSettings.DiffQueryRequestType;
            // Which storages are created depends on the configured request type, so the same set
            // is both checked and cleared.
            var deltaLinkStoragesPreviously = DeltaLinkStorageFactory.CreateDeltaLinkStorages(audit, _scopeManagedObjectPath);
            return deltaLinkStoragesPreviously;
        }

        private IWorkflow CreateWorkflowToClearPreviousData()
        {
            // The clearing runs as a single action work item inside its own workflow.
            return new Ellavan.Auditing.Workflow.Workflow(new ActionWorkItem(ClearPreviousVersionData));
        }

        private void ClearPreviousVersionData()
        {
            Trace.TraceInformation(Lc.mg("MeissaUpgradeWorkflowManager.CreateWorkflowToClearPreviousData.1"));
            foreach (var deltaLinkStorage in GetDeltaLinkStorages())
            {
                // Empty links are skipped and non-empty ones are overwritten with an empty string,
                // which CheckMeissaUpgrade reads as no earlier collection.
                if(string.IsNullOrEmpty(deltaLinkStorage.Load()))
                    continue;
                deltaLinkStorage.Save(string.Empty);
            }

            var rtdbStorageFactory = new RealTimeDBStorageFactory(_scopeManagedObjectPath);
            // Every real-time dump file listed under the scope path is deleted by its name.
            foreach (var dumpInformation in rtdbStorageFactory.GetRealTimeDumps())
            {
                FileHelper.DeleteFileSafe(dumpInformation.Name);
            }

            var filesWithSettingsOfCurrentExecution = new DiffQueryDataCollectionSettingsManager(_scopeManagedObjectPath);
            filesWithSettingsOfCurrentExecution.Drop();

            // The version is written only after every clearing step has returned, so a step that
            // throws leaves it unrecorded.
            SaveMeissaVersionInformation();
            Trace.TraceInformation(Lc.mg("MeissaUpgradeWorkflowManager.CreateWorkflowToClearPreviousData.2"));
        }
    }
}
