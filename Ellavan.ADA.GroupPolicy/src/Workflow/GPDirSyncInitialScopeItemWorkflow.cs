/*
 * Scope-level workflow for the initial Group Policy directory-sync collection. It passes a null
 * logger factory to the base and creates its executor with a logger from
 * FullCollectionScopeItemLoggerFactory.
 */
using System;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    public class GpDirSyncInitialScopeItemWorkflow : GpCommonScopeItemExecutionManager
    {
        /// <summary>
        /// Collection type passed through unchanged to the executor.
        /// </summary>
        private readonly DataCollectionType dataCollectionType;

        public GpDirSyncInitialScopeItemWorkflow(Guid containerId, Guid scopeId, DataCollectionType dataCollectionType,
            string errorFileName)
            : base(containerId, scopeId, errorFileName, null)
        {
            this.dataCollectionType = dataCollectionType;
        }

        /// <summary>
        /// A new logger factory and executor are built per call, from the base's event logger,
        /// configuration, scope id and error file name.
        /// </summary>
        protected override SynchronizedExecutor CreateExecutor()
        {
            var loggerFactory = new FullCollectionScopeItemLoggerFactory(this.EventLogger, this.Configuration);
            return new GpDirSyncInitialWorkflowExecutor(
                this.scopeItemId, this.Configuration, loggerFactory.GetLoger(), this.dataCollectionType,
                this.errorFileName);
        }
    }
}
