/*
 * Runs one container workflow per container configured for an audited system, all of them in
 * parallel. Execute calls LogStart, OnComponentsCreating, CreateExecutionManagers,
 * OnComponentsExecuting, the parallel run and OnComponentsExecuted in that order, and calls
 * LogStop from its finally block. A failing container is traced and swallowed, so the other
 * containers still run. A failure outside that is traced and passed to LogError. Subclasses must
 * supply CreateExecutionManager; the hooks and logging methods do nothing unless overridden.
 */
using Ellavan.AuditCore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Ellavan.Auditing.Workflow
{
    using Common.Services;
    using Common.Services.IO;
    using Common.Services.Threading;
    using AuditCoreHelpers.ConfigurationDataModelHelpers;

    public abstract class AuditedSystemWorkflowExecutionManager : IExecutionManager
    {
        private readonly TimeSpan waitTimeout;
        private readonly string statusDirectory;

        protected AuditedSystemWorkflowExecutionManager(Guid auditedSystemId, String subsystemName, String statusDirectory, TimeSpan waitTimeout)
        {
            this.AuditedSystemId = auditedSystemId;
            this.SubsystemName = subsystemName;
            this.waitTimeout = waitTimeout;
            this.statusDirectory = statusDirectory;
        }

        protected Guid AuditedSystemId { get; private set; }

        protected string SubsystemName { get; private set; }

        /// <summary>
        /// Creates the execution managers.
        /// </summary>
        /// <returns><see cref="ContainerWorkflowExecutionManager"/>[].</returns>
        protected virtual IEnumerable<ContainerWorkflowExecutionManager> CreateExecutionManagers()
        {
            List<ContainerWorkflowExecutionManager> managers = new List<ContainerWorkflowExecutionManager>();

            // The Key property of each key in the returned map is used as the container id; all
            // managers share this system's id, subsystem name, status directory and timeout.
            foreach (var scopedGuidItem in CommonContainerConfigurationHelper.GetScopedItems(null, new List<Guid> { AuditedSystemId }, null).Keys)
            {
                managers.Add(CreateExecutionManager(scopedGuidItem.Key, AuditedSystemId, SubsystemName, statusDirectory, waitTimeout));
            }

            return managers;
        }
        
        /// <summary>
        /// Executes workflow for every configured audited container.
        /// </summary>
        public virtual void Execute()
        {
            try
            {
                this.LogStart();
                this.OnComponentsCreating();
                var componentsToExecute = this.CreateExecutionManagers();
                this.OnComponentsExecuting();

                // Parallel.ForEach blocks until every component finishes, and it may call
                // OnComponentExecuted from several threads at once.
                Parallel.ForEach(componentsToExecute, ExecuteComponent);

                this.OnComponentsExecuted();
            }
            catch (Exception err)
            {
                Trace.TraceError("Unable to execute workflow for audited systems due to the unexpected error.\r\nError details: {0}", err);
                // The scope name is null because this failure is not tied to one container.
                this.LogError(err, null);
            }
            finally
            {
                this.LogStop();
            }
        }

        private void ExecuteComponent(ContainerWorkflowExecutionManager component)
        {
            try
            {
                component.Execute();
                // Runs only when the component completed without throwing.
                this.OnComponentExecuted(component);
            }
            catch (Exception err)
            {
                Trace.TraceError("Unable to execute workflow for a container due to the unexpected error.\r\nError:{0}", err);
            }
        }

        #region Abstract and Virtual methods

        // must be overriden in inherited implementation
        protected abstract ContainerWorkflowExecutionManager CreateExecutionManager(Guid containerId, Guid auditedSystemId, String subsystemName, String statusDirectory, TimeSpan waitTimeout);

        // uses in "on" events:
        protected virtual void OnComponentExecuted(ContainerWorkflowExecutionManager component) { }
        protected virtual void OnComponentsCreating() {}
        protected virtual void OnComponentsExecuting() {}
        protected virtual void OnComponentsExecuted() {}

        // manages logging
        protected virtual void LogStart() { }
        /// <summary>
        /// Called from Execute's finally block, so it runs even when LogStart or the run itself
        /// throws.
        /// </summary>
        protected virtual void LogStop() { }
        protected virtual void LogError(Exception e, String scopeName) { }
        protected virtual void LogWarning(String message, String scopeName) { }

        #endregion
    }
}
