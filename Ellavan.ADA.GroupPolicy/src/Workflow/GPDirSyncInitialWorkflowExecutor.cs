/*
 * Runs the initial Group Policy collection as a composite. Its own workflow comes from
 * GpDirSyncInitialWorkflowManager, and three child executors are added in order: directory sync, a
 * summary event collector, and a policy snapshot executor. All share the same settings, logger and
 * collection type.
 */
using System.Collections.Generic;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;
using System;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    /// <summary>
    /// The base receives the scope id and the AD collection-service impersonator name.
    /// </summary>
    public class GpDirSyncInitialWorkflowExecutor : CompositeWorkflowExecutor
    {
        private readonly ILogger logger;
        private readonly GroupPolicySettings setting;
        private readonly string errorFileName;
        private readonly DataCollectionType dataCollectionType;

        public GpDirSyncInitialWorkflowExecutor(
            Guid scopeId, GroupPolicySettings setting, ILogger logger,
            DataCollectionType dataCollectionType, string errorFileName)
            : base(scopeId, CommonResourceIds.AdCollectionServiceImpersonatorName)
        {
            this.setting = setting;
            this.logger = logger;
            this.errorFileName = errorFileName;
            this.dataCollectionType = dataCollectionType;
        }

        /// <summary>
        /// A new manager is built for each call, so its session time is taken when the workflow is
        /// created.
        /// </summary>
        protected override IWorkflow CreateWorkflow()
        {
            var managerWorkflow = new GpDirSyncInitialWorkflowManager(this.setting, this.errorFileName, this.logger);
            return managerWorkflow.CreateWorkflow();
        }

        /// <summary>
        /// Child list order is directory sync, summary events, then policy snapshot.
        /// </summary>
        protected override IEnumerable<SynchronizedExecutor> CreateExecutors()
        {
            var result = new List<SynchronizedExecutor>();

            // Summary-collector settings are read from the short-term archive path for this scope.
            var defaultSummarySettings = new EventCollectorSettingsManager(
                this.setting.CommonSettings.AuditArchive.ShortTermArchivePath, this.setting.ScopeSettings.Name).
                GetSettings();

            // The error file name is not passed here, so the directory-sync executor uses its
            // default of null.
            result.Add(
                new GpDirSyncWorkflowExecutor(
                    this.setting, new AuditSystemDirSyncCollectSettings(GroupPolicySettings.GroupPolicyAuditedSystemGuid),
                    this.logger, this.dataCollectionType));

            // Pairs collection options built from the audit-system settings and the loaded summary
            // settings with the matching reporting options.
            var eventCollectorOptions = new GpDcOptionsContainer(
                EventCollectOptionsFactory.GetSummaryCollectorOptions(this.setting.AuditSystemSettings, defaultSummarySettings),
                EventCollectReportingOptionsFactory.GetSummaryCollectorOptions());

            var summaryExecutor = new EventWorkflowExecutor(
                this.setting,
                eventCollectorOptions,
                this.logger,
                true,
                false,
                null,
                null);

            result.Add(summaryExecutor);

            // Only the snapshot executor of the three receives the error file name.
            result.Add(new GpPolicySnapshotWorkflowExecutor(this.setting, this.logger, this.dataCollectionType, this.errorFileName));

            return result;
        }
    }
}
