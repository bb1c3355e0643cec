/*
 * Runs the initial Active Directory collection for a container and, for scope items whose initial
 * archive is not yet complete, archives their last snapshot into the long-term archive under one
 * shared session. CreateWorkflowComponent records the ids of pending items, and
 * OnComponentsExecuting creates the archive manager only when the product is not freeware and at
 * least one item is pending. After each component runs, OnComponentExecuted archives that item's
 * snapshot, remembers it for reporting and stamps the shared session into its collector settings.
 * OnComponentsExecuted then writes session metadata for each archived item and synchronizes the
 * state-in-time configuration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security;
using Ellavan.ADA.ActiveDirectory.DBReporting;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.DirSyncMatcher.Workflow;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
    /// <summary>
    /// Provides workflow for dirsync matcher initial monitoring.
    /// </summary>
    public class AdInitialContainerWorkflow : AdContainerSynchronizedWorkflow
    {
        #region Properties

        /// <summary>
        /// Stays null when the product is freeware or no item is pending, and every later step
        /// checks for null before using it.
        /// </summary>
        private AdLongTermArchiveManager _stateInTimeApplier;
        private readonly TimeSpan _waitTimeout;
        /// <summary>
        /// Null until Session is first read, then fixed for the lifetime of this workflow instance.
        /// </summary>
        private DateTime? _session;

        /// <summary>
        /// Ids of scope items whose initial archive was not complete when their component was
        /// created; only these get state-in-time work.
        /// </summary>
        private List<Guid> _itemsForSynchronization;
        /// <summary>
        /// Scope items whose last snapshot was archived successfully; only these receive session
        /// metadata at the end.
        /// </summary>
        private List<ScopeCommonSettings> _forReport;

        #endregion  Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="AdInitialContainerWorkflow"/> class.
        /// </summary>
        /// <param name="containerId">Identifier of the container that the workflow is assosiated with.</param>
        /// <param name="subsystem">The subsystem.</param>
        /// <param name="waitTimeout">The timeout of wait for initial IHC finish.</param>
        public AdInitialContainerWorkflow(Guid containerId, string subsystem, TimeSpan waitTimeout)
            : base(containerId, Guid.Parse(ResourceStrings.GetString(536772591)), subsystem,
            RepositoryHelper.ConstructStatusDirectoryPath(containerId, Guid.Parse(ResourceStrings.GetString(536772591))),
            waitTimeout, new InitialExecutionSyncPolicy(ResourceStrings.GetString(536770593), containerId))
        {
            // The same timeout goes to the base class and is kept here for the per-item
            // components.
            _waitTimeout = waitTimeout;
            _itemsForSynchronization = new List<Guid>();
            _forReport = new List<ScopeCommonSettings>();
        }

        /// <summary>
        /// Creates the workflow component.
        /// </summary>
        /// <param name="scopeItem">Scope item that workflow component processes.</param>
        /// <returns>
        /// Returns composite workflow component.
        /// </returns>
        protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeItem)
        {
            // A component is always returned, but only items that have not finished their initial
            // archive are queued for synchronization.
            var manager = new ArchiveInitialCompletionManager(CommonContainerConfiguration.CommonSettings);
            if (!manager.IsInitialCompeleted(scopeItem))
            {
                _itemsForSynchronization.Add(scopeItem.Id);
            }

            return AdWorkflowComponentsFactory.GetInitialWorkflowComponent(scopeItem, CommonContainerConfiguration, _waitTimeout);

        }

        /// <summary>
        /// Gets session
        /// </summary>
        protected DateTime Session
        {
            get
            {
                // Lazily stamps the current UTC time once, so the archive manager, the collector
                // settings and the metadata all share one session start.
                if (_session == null)
                {
                    _session = DateTime.UtcNow;
                }
                return _session.Value;
            }
        }

        /// <summary>
        /// Prepares the long-term archive manager for scope items that need synchronization.
        /// </summary>
        protected override void OnComponentsExecuting()
        {
            if (IsFreeware)
                return;

            if (!_itemsForSynchronization.Any())
                return;

            // Reading Session here sets _session, which OnComponentsExecuted relies on when it
            // uses _session.Value whenever this manager exists.
            _stateInTimeApplier = new AdLongTermArchiveManager(CommonContainerConfiguration, new Dictionary<string, SnapshotInformation>(), Session);
        }

        /// <summary>
        /// Synchronizes state-in-time
        /// </summary>
        /// <param name="result"></param>
        /// <exception cref="Exception"></exception>
        protected override void OnComponentExecuted(ScopeItemWorkflowExecutionResult result)
        {
            try
            {
                if (_itemsForSynchronization.Contains(result.ScopeItem.Id))
                {
                    if (_stateInTimeApplier != null && _stateInTimeApplier.ArchiveLastSnapshot(result.ScopeItem))
                    {
                        _forReport.Add(result.ScopeItem);
                    }

                    // Runs for each pending item even when no archive manager exists, so collector
                    // settings always receive the shared session.
                    var collectorSettingsManager = new CollectorSettingsManager(RepositoryFactory.CreateStaRepository(CommonContainerConfiguration.CommonSettings.AuditArchive, result.ScopeItem).RealTimeDirectory);
                    var collectorSettings = collectorSettingsManager.LoadCollectorSettings();
                    collectorSettings.Session = Session;
                    collectorSettingsManager.SaveCollectorSettings(collectorSettings); // StateInTime needs new session
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(ResourceStrings.GetString(536770539), result.ScopeItem.Name, ex);
                
                // The rethrown exception carries the component's own error description as its
                // inner exception only when that component ended with Error status.
                throw new Exception(string.Format(ResourceStrings.GetString(536770539), result.ScopeItem.Name, ex.Message), result.ExecutionResult.Status == WorkflowComponentStatus.Error ? new Exception(result.ExecutionResult.Description) : null);
            }
        }

        /// <summary>
        /// Saves metadata
        /// </summary>
        /// <param name="results"></param>
        protected override void OnComponentsExecuted(IEnumerable<ScopeItemWorkflowExecutionResult> results)
        {
            if (!_itemsForSynchronization.Any())
                return;

            if (_stateInTimeApplier != null)
            {
                // One metadata object is built and shared by all reported items, so every item
                // gets the same start and end times.
                SessionMetadata metadata = new SessionMetadata
                {
                    MonitoringPlan = CommonContainerConfiguration.Id.ToString(ResourceStrings.GetString(536770478)),
                    SessionStart = _session.Value,
                    SessionEnd = GetSynchronizationSessionEndTime()
                };

                // A failure for one item is traced as a warning and does not stop the remaining
                // items.
                foreach (var item in _forReport)
                {
                    try
                    {
                        _stateInTimeApplier.ArchiveSessionMetadata(metadata, item);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceWarning(ResourceStrings.GetString(536770486), item.Name, ex);
                    }
                }
            }
            // Runs whenever items were pending, even in freeware mode where no archive manager
            // exists; failures are traced and not rethrown.
            try
            {
                ADSitHelper.SynchronizeSitConfiguration(CommonContainerConfiguration);
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format(ResourceStrings.GetString(536770404), CommonContainerConfiguration.AuditSystemSettings.ContainerName, ex));
            }
        }

        /// <summary>
        /// Gets session end time
        /// </summary>
        private DateTime GetSynchronizationSessionEndTime()
        {
            DateTime sessionEndTime = DateTime.UtcNow;

            // With one scope item or none, the current time is used and no existing snapshot
            // metadata is read.
            if (CommonContainerConfiguration.ScopeCommonSettings.Count <= 1)
                return sessionEndTime;

            var metaReader = new ActiveDirectoryLongTermArchiveSnapshotReader();
            IEnumerable<SnapshotMetadataInfo> snapshotsMetadata = metaReader.ReadSnapshotsMetadata(CommonContainerConfiguration);
            List<SnapshotMetadataInfo> metadata = snapshotsMetadata.Where(e => e.Metadata != null).ToList();

            if (metadata.Any())
            {
                DateTime maxSessionEndTime = metadata.Max(e => e.Metadata.SessionEnd);
                // Reuses the latest existing session end when the current time is less than three
                // days past it. Example: now is day 10 and the latest end is day 8, so 10 < 11 and
                // day 8 is used; with a latest end of day 5, 10 < 8 is false and now is used.
                if (sessionEndTime < maxSessionEndTime.AddDays(3))
                {
                    sessionEndTime = maxSessionEndTime;
                }
            }

            return sessionEndTime;
        }

        /// <summary>
        /// Empty override, so this workflow writes nothing when it stops.
        /// </summary>
        protected override void LogStop()
        {
        }
    }
}
