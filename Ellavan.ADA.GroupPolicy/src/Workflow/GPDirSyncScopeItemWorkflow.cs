/*
 * Scope-level workflow for ongoing Group Policy directory-sync collection, logging service records
 * to a fixed file.
 */
using System;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    public class GpDirSyncScopeItemWorkflow : GpCommonScopeItemExecutionManager
    {
        private readonly DataCollectionType dataCollectionType;

        public GpDirSyncScopeItemWorkflow(Guid containerId, Guid scopeId, DataCollectionType dataCollectionType, string errorFileName)
            :
            base(containerId, scopeId, errorFileName, new ServiceRecordsLoggerFactory(UntranslatableRes.ServiceRecordsFileDirsync))
        {
            this.dataCollectionType = dataCollectionType;
        }

        /// <summary>
        /// Returns null when the collector settings say RunInSingleProcess, so this scope gets no
        /// separate executor.
        /// </summary>
        protected override SynchronizedExecutor CreateExecutor()
        {
            var collectorSetting =
                new AdCollectorSettingsManager(this.Configuration.CommonSettings.AuditArchive.ShortTermArchivePath,
                                             this.Configuration.ScopeSettings.Name).GetSettings();

            if (collectorSetting.RunInSingleProcess)
                return null;

            ILogger memoryLogger = new MemoryLogger();
            // Entries go to an in-memory logger and to a silenced wrapper around the event logger.
            ILogger eventLogger = new CompositeLoger(memoryLogger, new SilencedLogger(this.EventLogger));

            // Unlike the initial workflow, this executor receives the error file name.
            return new GpDirSyncWorkflowExecutor(
                this.Configuration, new AuditSystemDirSyncCollectSettings(GroupPolicySettings.GroupPolicyAuditedSystemGuid), 
                eventLogger, this.dataCollectionType, this.errorFileName);
        }
    }
}
