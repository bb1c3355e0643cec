/*
 * Runs one audit pass for a container. It loads the container's common configuration lazily, turns
 * each scope setting into a workflow component and runs them through WorkflowComponentExecutor.
 * Scope and container statuses are written through one ComponentStatusSetter. Execute fixes the
 * order of the virtual hooks: LogStart, TrySynchronizeExecution, the license and Enabled check,
 * OnComponentsCreating, CreateWorkflowComponents, OnComponentsExecuting, the per-component
 * callbacks and OnComponentsExecuted, with LogStop and Leave in the finally block. A parent-exit
 * watcher cancels the token that running components receive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigurationSubscriptions;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Common.ComponentStatus;
using Ellavan.Common.Services.Threading;

namespace Ellavan.Auditing.Workflow
{
    public abstract class ContainerWorkflowExecutionManager : IExecutionManager
    {
        /// <summary>
        /// Created once in the constructor from the container id, subsystem name and status
        /// directory; every scope and container status here is written through it.
        /// </summary>
        private readonly IComponentStatusSetter _containerStatus;
        private readonly TimeSpan _timeout;
        private CommonContainerConfiguration _commonContainerConfiguration;

        protected ContainerWorkflowExecutionManager(Guid containerId, Guid auditedSystemId, string subsystemName, string statusDirectory, TimeSpan waitTimeout)
        {
            ContainerId = containerId;
            AuditedSystemId = auditedSystemId;
            SubsystemName = subsystemName;
            _timeout = waitTimeout;
            _containerStatus = new ComponentStatusSetter(containerId, subsystemName, statusDirectory);
        }

        public Guid ContainerId { get; private set; }
        public Guid AuditedSystemId { get; private set; }
        protected string SubsystemName { get; private set; }

        protected bool UpdateStatusOnCompletion { get; set; }

        /// <summary>
        /// Loaded from CommonContainerConfigurationProvider on first read and cached afterwards; if
        /// the provider returns null, the next read queries it again.
        /// </summary>
        protected CommonContainerConfiguration CommonContainerConfiguration
        {
            get
            {
                if (_commonContainerConfiguration == null)
                {
                    var provider = new CommonContainerConfigurationProvider(ContainerId, AuditedSystemId);

                    _commonContainerConfiguration = provider.GetConfiguration();
                }

                return _commonContainerConfiguration;
            }
        }

        /// <summary>
        /// Maps each created component back to its scope settings, which the result callbacks in
        /// Execute use to find the scope id and name. A null from CreateWorkflowComponent drops
        /// that scope from the run.
        /// </summary>
        protected virtual Dictionary<WorkflowComponent, ScopeCommonSettings> CreateWorkflowComponents()
        {
            var workflowComponents = new Dictionary<WorkflowComponent, ScopeCommonSettings>();

            foreach (ScopeCommonSettings scopeCommonSettings in CommonContainerConfiguration.ScopeCommonSettings)
            {
                WorkflowComponent workflowComponent = CreateWorkflowComponent(scopeCommonSettings);
                if (workflowComponent == null)
                {
                    continue;
                }

                workflowComponents.Add(workflowComponent, scopeCommonSettings);
            }

            return workflowComponents;
        }

        protected virtual string GetAdditionalScopeProcessParameters()
        {
            return null;
        }

        /// <summary>
        /// By default each scope becomes a ScopeProcessWorkflowComponent built from the container
        /// id, the scope id, the wait timeout and GetAdditionalScopeProcessParameters, which is
        /// null unless overridden.
        /// </summary>
        protected virtual WorkflowComponent CreateWorkflowComponent(
            ScopeCommonSettings scopeItem)
        {
            return new ScopeProcessWorkflowComponent(ContainerId, scopeItem.Id, _timeout, GetAdditionalScopeProcessParameters());
        }

        public virtual void Execute()
        {
            // The watcher's exit handler cancels this source, and its token is the one passed to
            // the executor, so the parent exiting stops the running components.
            var cancellationTokenSource = new CancellationTokenSource();
            var parentExitWatcher = new ParentExitWatcher();
            parentExitWatcher.AddExitHandler((sender, args) =>
                {
                    cancellationTokenSource.Cancel();
                });
            parentExitWatcher.Start2();
            try
            {
                LogStart();

                // When synchronization is refused, the container is marked Completed without
                // running anything; the finally block still runs LogStop and Leave.
                if (!TrySynchronizeExecution())
                {
                    SetContainerStatusSafe(WorkflowComponentStatus.Completed, null);
                    return;
                }

                Trace.TraceInformation("ContainerExecutionManager: License is {0}", CommonContainerConfiguration.AuditSystemSettings.Enabled); 

                // CheckLicense is evaluated first; it and the Enabled setting must both be true,
                // otherwise no components are created and only OnLicenseExpired runs.
                if (new LicenseVerifier().CheckLicense(AuditedSystemId) &&
                    CommonContainerConfiguration.AuditSystemSettings.Enabled)
                {
                    //Create processes
                    OnComponentsCreating();
                    Dictionary<WorkflowComponent, ScopeCommonSettings> workflowComponents
                        = CreateWorkflowComponents();
                    OnComponentsExecuting();

                    // Both lists are captured by the local result functions below. errors gets
                    // entries only when handling a faulted component itself throws, so a component
                    // failure alone leaves the container Completed while its scope is marked
                    // Failed.
                    var allResults = new List<ScopeItemWorkflowExecutionResult>();
                    var errors = new List<string>();
                    if (workflowComponents.Any())
                    {
                        WorkflowComponentExecutor.Execute(
                            workflowComponents.Keys.ToList(),
                            cancellationTokenSource.Token,
                            PerformSuccessExecutionResult,
                            PerformFaultedExecutionResult);

                        // Reached only when at least one component was created; with an empty map
                        // neither the executor nor this hook is called.
                        OnComponentsExecuted(allResults);
                    }

                    // Called for a component that returned a result: it records the result, passes
                    // it to OnComponentExecuted and writes the scope status; an exception from
                    // SetScopeStatus is not caught here.
                    void PerformSuccessExecutionResult(WorkflowComponent x, WorkflowComponentExecutionResult y)
                    {
                        ScopeItemWorkflowExecutionResult result = new ScopeItemWorkflowExecutionResult(y, workflowComponents[x]);
                        allResults.Add(result);
                        OnComponentExecuted(result);
                            
                        SetScopeStatus(workflowComponents[x].Id, y.Status, y.Description);
                    }

                    void PerformFaultedExecutionResult(WorkflowComponent x, Exception y)
                    {
                        try
                        {
                            Trace.TraceError("ContainerExecutionManager: Error on component '{0}' execution: {1}", workflowComponents[x].Id, y);

                            LogError(y, workflowComponents[x].Name);

                            WorkflowComponentExecutionResult scopeItemExecutionResult = new WorkflowComponentExecutionResult();
                            scopeItemExecutionResult.Description = y.Message;
                            scopeItemExecutionResult.Status = WorkflowComponentStatus.Failed;

                            allResults.Add(new ScopeItemWorkflowExecutionResult(scopeItemExecutionResult, workflowComponents[x]));

                            // The inner message is appended with no separator, so name "Files",
                            // message "Run failed" and inner message "Disk full" give "Files: Run
                            // failedDisk full".
                            SetScopeStatus(workflowComponents[x].Id, WorkflowComponentStatus.Failed,
                                workflowComponents[x].Name + ": " + y.Message + (y.InnerException == null ? null : y.InnerException.Message));
                        }
                        catch (Exception ex)
                        {
                            // Anything thrown while recording the fault, such as by LogError or
                            // SetScopeStatus, is traced and kept, so the container is later
                            // reported Failed.
                            Trace.TraceError("ContainerExecutionManager: Error on scope '{0}' execution handling {1}", workflowComponents[x].Id, ex);
                            errors.Add(ex.Message);
                        }
                    }

                    if (errors.Any())
                    {
                        // Aggregate puts a newline before every message and Trim removes the
                        // leading one: errors "a" and "b" give "\na\nb", trimmed to "a\nb".
                        var errorMessage = errors.Aggregate("", (current, message) => current + Environment.NewLine + message).Trim();
                        SetContainerStatusSafe(WorkflowComponentStatus.Failed, errorMessage);
                    }
                    else
                    {
                        SetContainerStatusSafe(WorkflowComponentStatus.Completed, null);
                    }
                }
                else
                {
                    OnLicenseExpired();
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                // Cancellation is caught above without writing a container status; every other
                // exception is logged and marks the container Failed with its message.
                Trace.TraceError("ContainerExecutionManager: Error on container execution: {0}", exception);

                LogError(exception, null);
                SetContainerStatusSafe(WorkflowComponentStatus.Failed, exception.Message);
            }
            finally
            {
                parentExitWatcher.Stop();

                LogStop();

                Leave();
            }
        }

        protected virtual bool TrySynchronizeExecution()
        {
            return true;
        }

        protected virtual void Leave()
        {
        }

        protected virtual void OnLicenseExpired()
        {
        }

        /// <summary>
        /// Builds a new LicenseManager on every read, so the value is never cached.
        /// </summary>
        protected bool IsFreeware
        {
            get { return new LicenseManager(AuditedSystemId).Freeware; }
        }

        protected virtual void OnComponentExecuted(ScopeItemWorkflowExecutionResult result) 
        { 
        }

        protected virtual void OnComponentsCreating() 
        {
        }

        protected virtual void OnComponentsExecuting()
        { 
        }

        protected virtual void OnComponentsExecuted(IEnumerable<ScopeItemWorkflowExecutionResult> results)
        { 
        }

        /// <summary>
        /// Unlike SetContainerStatusSafe, this lets exceptions from the setter reach the caller.
        /// </summary>
        private void SetScopeStatus(Guid scopeId, WorkflowComponentStatus status, string description)
        {
            _containerStatus.SetScopeStatus(scopeId, WorkflowComponentStatusConverter.Convert(status), description);
        }

        /// <summary>
        /// Traces and swallows any error from writing the status, so a failed write cannot escape
        /// from the catch block of Execute.
        /// </summary>
        private void SetContainerStatusSafe(WorkflowComponentStatus status, string description)
        {
            try
            {
                _containerStatus.SetContainerStatus(WorkflowComponentStatusConverter.Convert(status), description);
            }
            catch (Exception exception)
            {
                Trace.TraceError("Error setting container status: {0}", exception);
            }
        }

        /// <summary>
        /// Subscribes to data-collection commands using the container id in "B" format, with
        /// braces, and the audited system id; a command named "Terminate" cancels the given source.
        /// The handler is attached after Subscribe is called.
        /// </summary>
        private DataCollectionCommandSubscription Subscribe(CancellationTokenSource handleStop)
        {
            var subscription =
                new DataCollectionCommandSubscription(ContainerId.ToString("B"), AuditedSystemId);
            subscription.Subscribe();
            subscription.ConfigurationChanged += (sender, args) =>
            {
                if (args.Command.Name == "Terminate")
                {
                    Trace.TraceInformation("Server requests terminate");
                    handleStop.Cancel();
                }
            };

            return subscription;
        }

        protected virtual void LogStart()
        { 
        }

        protected virtual void LogStop()
        {
        }

        protected virtual void LogError(Exception exception, string scopeName)
        {
        }

        protected virtual void LogWarning(string message, string scopeName)
        {
        }
    }
}
