/*
 * Wraps another execution manager so that tracing is set up before it runs: Execute reads the
 * container name from the configuration server, initializes tracing for the audit system,
 * container and scope item, traces args, then delegates.
 */
using System;
using Ellavan.ADA.Common.Tracing;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Workflow.Common
{
    public class TracingExecutionManager : IExecutionManager
    {
        private readonly Guid auditSystem;
        private readonly Guid container;
        private readonly Guid scopeItem;
        private IExecutionManager internalExecutionManager;
        private readonly string scopeItemName;
        private readonly string suffix;
        private readonly string[] args;


        public TracingExecutionManager(string[] args, Guid auditSystem, Guid container, Guid scopeItem, string scopeItemName, string suffix = null)
        {
            this.auditSystem = auditSystem;
            this.container = container;
            this.scopeItem = scopeItem;
            this.scopeItemName = scopeItemName;
            this.suffix = suffix;
            this.args = args;
        }

        #region IExecutionManager Members

        /// <summary>
        /// Keeps only one inner manager; a later call replaces the earlier one.
        /// </summary>
        public void AddExecutionManager(IExecutionManager manager)
        {
            internalExecutionManager = manager;
        }

        public void Execute()
        {
            string containerName = new ContainerConfigurationLoader(ConfigServerFactory.GetInstance(), container).ContainerName;
            AdTraceHelper.InitTracing(auditSystem, container, containerName, scopeItem, scopeItemName, suffix);
            ArgumentsTraceHelper.TraceArguments(args);

            // Without a prior AddExecutionManager call, Execute only sets up tracing and returns.
            internalExecutionManager?.Execute();
        }
        #endregion
    }
}
