/*
 * Runs the Group Policy summary report once state-in-time snapshots have been uploaded for the
 * container's scope items. The base workflow drives execution, this class supplies each scope
 * item's component through the factory, and the OnSitSnapshotsUploaded callback then does the
 * summary work. That callback aggregates the execution results, gathers every summary dump file
 * from each scope item's repository, and reads them as changes ordered by modification time. It
 * then hands the changes to a summary handler, and to a database incremental handler for scope
 * items with a new full GP snapshot. The report is skipped while an initial collection is still
 * needed, and a license summary plus a warning are sent when the license expires.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.IO.Serialization;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.GroupPolicy.Configuration;
using Ellavan.ADA.GroupPolicyReportingLibrary;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.InitialCompletionServices;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Reporting.MailNotification.Common;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Time;
using Ellavan.Common.StateInTimeUpload;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    public class GpSummaryAnalyzerContainerWorkflow : GpSnapshotUploaderContainerWorkflow
    {
        /// <summary>
        /// Passed with the container id to SummaryExecutionSyncPolicy in the constructor.
        /// </summary>
        public const string InstanceId = @"GpSummaryContainerWorkflow_1300CD9C-685D-4A6E-93D9-3E886A3C868A";
        
        private readonly TimeSpan mWaitTimeout;
        private readonly DataCollectionType mDataCollectionType;

        /// <summary>
        /// Null until NeedInitial first evaluates it; after that the cached value is reused for the
        /// life of this instance.
        /// </summary>
        private bool? needInitial;

        public GpSummaryAnalyzerContainerWorkflow(Guid containerId, string subsystem, TimeSpan waitTimeout, DataCollectionType dataCollectionType)
            : base(containerId, subsystem, waitTimeout, new SummaryExecutionSyncPolicy(InstanceId, containerId))
        {
            mWaitTimeout = waitTimeout;
            mDataCollectionType = dataCollectionType;
        }

        protected override void OnLicenseExpired()
        {
            var changeProviderType = ChangeProviderType.GroupPolicy;
            var repositoryPath = RepositoryHelper.ConstructStaPath(CommonContainerConfiguration.CommonSettings.AuditArchive);
            var summaryHandlerCreator = new GpSummaryHandlerCreator();
            // The license summary handler is built with CollectionState.Unknown and is given null
            // instead of a change list.
            summaryHandlerCreator.CreateLicenseSummaryHandler(CommonContainerConfiguration.AuditSystemSettings, CollectionState.Unknown, repositoryPath).Process(null);

            EventLogger.LogRecord(new ServiceRecord(GetLicenseExpiredMessage(), null, Status.Warning,
                changeProviderType.ToString()));
        }

        public bool NeedInitial
        {
            get
            {
                // Evaluated lazily, so the initial-completion check runs at most once per instance
                // once a value is stored.
                if (needInitial == null)
                {
                    var initialCompletionManager = new GpInitialCompletionManager(CommonContainerConfiguration.CommonSettings);
                    needInitial = ContainerInitialReportHelper.IsNeedInitial(initialCompletionManager, CommonContainerConfiguration);
                    Trace.TraceInformation($"Is need initial for summary: {needInitial}");
                }

                return needInitial.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Each scope item's component is built with the same timeout and data collection type,
        /// plus the base's zeroSessionNeedsToBeReuploaded flag.
        /// </summary>
        protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeItem) =>
            GpWorkflowComponentsFactory.GetSummaryWorkflowComponent(scopeItem, CommonContainerConfiguration, mWaitTimeout, mDataCollectionType, zeroSessionNeedsToBeReuploaded);

        protected override void OnSitSnapshotsUploaded(IEnumerable<ScopeItemWorkflowExecutionResult> results)
        {
            try
            {
                Trace.TraceInformation("[Started OnSitSnapshotsUploaded]");
                // While an initial collection is needed, the method returns before updating the
                // logger status or touching any dump file.
                if (NeedInitial)
                {
                    Trace.TraceInformation("Trying do summary report while Initial is needed.");
                    return;
                }

                // The single aggregated result drives two things: its Status sets the logger
                // status, and its collection state is passed to the summary handler.
                var finalContainerResult = ComponentsExecutionResultHelper.AggregateResults(results
                    .Select(r => r.ExecutionResult)
                    .ToList());
            
                EventLogger.UpdateStatus(SummaryContainerHelper.GetLoggerStatus(finalContainerResult.Status));

                var allNewDumpsDirectories = new List<string>();

                Trace.TraceInformation("[Started uploaded GP changes read]");

                var allDumpsRepositoryInfo = new List<DumpInfo>();

                foreach (var result in results)
                {
                    var repository = RepositoryFactory.CreateStaRepository(
                        CommonContainerConfiguration.CommonSettings.AuditArchive,
                        result.ScopeItem.Name,
                        result.ScopeItem.Id);

                    allNewDumpsDirectories.Add(repository.GpSummaryDumpsDirectory);
                    // Directory.GetFiles throws if a scope item's dump directory is missing, which
                    // ends the whole summary in the catch below rather than skipping that item.
                    foreach (string file in Directory.GetFiles(repository.GpSummaryDumpsDirectory))
                    {
                        Trace.TraceInformation(file);
                        allDumpsRepositoryInfo.Add(new DumpInfo() {DumpPath = file, ItemSettings = result.ScopeItem});
                    }
                }

                // Dumps from all scope items are merged into one stream sorted by each change's
                // ModificationTime using DateTimeComparer, read through the retry binary reader
                // factory.
                var auditDataProvider = new SortedDumpsCompletedAuditDataProvider<GPChangeElem, DateTime>(allDumpsRepositoryInfo, SerializableCollectionStorageReaderFactory<GPChangeElem>.CreateRetryBinaryReader,
                    elem => elem.ModificationTime, new DateTimeComparer(), new GpAuditDataDumpInfoUpdater(), DumpInfoServices.SafeDelete, new ADCRDeserializationBinder());

                var summaryHandlerCreator = new GpSummaryHandlerCreator();
                var repositoryPath = RepositoryHelper.ConstructStaPath(CommonContainerConfiguration.CommonSettings.AuditArchive);
                var handler = summaryHandlerCreator.CreateSummaryHandler(CommonContainerConfiguration.AuditSystemSettings, SummaryContainerHelper.GetCollectionState(finalContainerResult), false, repositoryPath);
                // Materialized once, so the database step and the summary handler enumerate the
                // same list instead of re-reading the dumps.
                var changes = auditDataProvider.CollectAuditData().ToList();

                WriteLogAboutInterestedScopeItems(results, changes);

                // The database step above runs before the summary handler, and both receive the
                // same changes.
                handler.Process(changes.Cast<IChange>());

                Trace.TraceInformation("[Finished OnSitSnapshotsUploaded]");
            }
            catch (Exception e)
            {
                Trace.TraceError("Failed to run summary report on container {0} - {1}", CommonContainerConfiguration.AuditSystemSettings.ContainerName, e);
                LogWarning("There was an error while running summary report: " + e.Message, null);
            }
        }

        private void WriteLogAboutInterestedScopeItems(IEnumerable<ScopeItemWorkflowExecutionResult> results, IEnumerable<GPChangeElem> changes)
        {
            // Database processing happens only when SIT snapshots apply to this collection type
            // and have not already been uploaded.
            if (!ShouldUploadSitSnapshots || SitDataUploaded)
            {
                return;
            }

            foreach (var result in results)
            {
                // Scope items with no new full GP snapshot in the archive are skipped; the
                // snapshot found supplies the name for the database handler.
                if (!GpSnapshotRepositoryHelper.TryGetNewFullGpSnapshot(result.ScopeItem,
                    CommonContainerConfiguration.CommonSettings.AuditArchive, InitialSnapshots, out var newFullGpSnapshot))
                {
                    continue;
                }

                // Despite its name this is a deferred filter, not a number: Any, Count, the
                // verbose log and handler.Process each re-run the case-insensitive match on item
                // name.
                var settingsChangesCount = changes.Where(change => change.ItemName.EqualsCaseInsensitive(result.ScopeItem.Name));
                if (settingsChangesCount.Any())
                {
                    var provider = new GroupPolicySettingsProvider(result.ScopeItem.ContainerId, result.ScopeItem.Id);
                    var settings = provider.GetConfiguration();
                    Trace.TraceInformation($"Process database-related actions for container: {result.ScopeItem.Name}, changes count {settingsChangesCount.Count()}");
                    LogCountModificationByGp(settingsChangesCount);
                    var handler = new GpDatabaseIncrementalHandler(settings, newFullGpSnapshot.Name);
                    handler.Process(settingsChangesCount);
                }
            }
        }

        void LogCountModificationByGp(IEnumerable<GPChangeElem> changes)
        {
            // Counting is only worth doing at Verbose trace level, so it returns early otherwise.
            if (TraceHelper.TraceLevel < Ellavan.Common.Services.RichTraceLevel.Verbose)
            {
                return;
            }

            // Collects distinct GPO ids first so each is logged once; for changes on GPOs A, A, B
            // it logs A with count 2 and B with count 1, and a malformed strGPOGuid makes the Guid
            // constructor throw.
            var gpos = new HashSet<Guid>();
            foreach (var change in changes)
            {
                var gpoGuid = new Guid(change.strGPOGuid);
                if (gpos.Contains(gpoGuid)) continue;
                gpos.Add(gpoGuid);
            }

            foreach (var gpoGuid in gpos)
            {
                TraceHelper.TraceVerbose($"Modified GPO {gpoGuid} count: {changes.Count(x => new Guid(x.strGPOGuid).Equals(gpoGuid))}");
            }
        }

        /// <summary>
        /// True only when the base allows SIT uploads and the collection type is OneTime or
        /// ScheduledAndRealTime.
        /// </summary>
        protected override bool ShouldUploadSitSnapshots => ShouldUploadSitSnapshotForGpSnapshotType(mDataCollectionType);

        private bool ShouldUploadSitSnapshotForGpSnapshotType(DataCollectionType dataCollectionType)
        {
            if (!base.ShouldUploadSitSnapshots)
            {
                return false;
            }

            return IsDataCollectionTypeWithFullSnapshot(dataCollectionType);
        }

        /// <summary>
        /// OneTime and ScheduledAndRealTime return true; every other DataCollectionType value
        /// returns false.
        /// </summary>
        private bool IsDataCollectionTypeWithFullSnapshot(DataCollectionType dataCollectionType)
        {
            if (dataCollectionType == DataCollectionType.OneTime)
            {
                return true;
            }

            return dataCollectionType == DataCollectionType.ScheduledAndRealTime;
        }
    }
}
