/*
 * Synchronized executor that builds a Group Policy directory-sync workflow for one scope, keyed by
 * the scope id and the AD collection collector name.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.GroupPolicy.Workflow 
{
    internal class GpDirSyncWorkflowExecutor : SynchronizedWorkflowExecutor
    {
        private ActiveDirectoryCommonSettings settings;
        private ILogger logger;
        private string errorFileName;
        private AuditSystemDirSyncCollectSettings directorySyncMatcher;
        private DataCollectionType dataCollectionType;

        public GpDirSyncWorkflowExecutor(
            ActiveDirectoryCommonSettings setting, AuditSystemDirSyncCollectSettings directorySyncMatcher, 
            ILogger logger, DataCollectionType dataCollectionType, string errorFileName = null)
            : base(setting.ScopeSettings.Id, CommonResourceIds.AdCollectionCollectorName)
        {
            this.settings = setting;
            this.directorySyncMatcher = directorySyncMatcher;
            this.logger = logger;
            this.errorFileName = errorFileName;
            this.dataCollectionType = dataCollectionType;
        }

        /// <summary>
        /// A new manager is built from the stored settings on every call.
        /// </summary>
        protected override IWorkflow CreateWorkflow()
        {
            return new GpDirSyncWorkflowManager(this.settings, this.directorySyncMatcher, this.logger, 
                this.dataCollectionType, this.errorFileName).CreateWorkflow();
        }
    }
}
