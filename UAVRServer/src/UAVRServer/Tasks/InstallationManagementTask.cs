/*
 * Drives agent installation work. Each Execute pulls three filtered snapshots from the shared
 * computer registry. For every computer that passes an online check, it queues an installation or
 * uninstallation task on a separate task processor. The passes run in a fixed order: scheduled
 * operations, then retries of failed ones that have a recorded start time, then deployment to
 * outdated but enabled agents. Orphan cleanup and a registry save follow. The per-computer helpers
 * trap their own exceptions, so one bad machine does not end a pass. An exception in Execute
 * itself skips the remaining steps, including Save.
 */
using System;
using TaskLib;
using Ellavan.UAVR.Common.EventLog;
using UAVR;
using UAVR.AgentStatuses;
using UAVR.Common.InstalledProductsSearcher;
using static UAVR.TraceService;
using UAVRServer.AgentInstallation;
using UAVRServer.AgentInstallation.Interfaces;
using UAVRServer.ManagedObjectManagement;
using UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry;
using UAVRServer.ManagedObjectManagement.ComputerManagement.Interfaces;
using UAVRServer.Tasks.InstallationTasks;

namespace UavrServer.Tasks
{
    public class InstallationManagementTask : BaseTask
    {
        /// <summary>
        /// Shared registry that is filtered on each run and saved at the end; the same computer
        /// objects are handed to the queued tasks.
        /// </summary>
        private readonly IComputerRegistry _globalComputerRegistry;
        /// <summary>
        /// Receives the InstallationTask and UnInstallationTask instances; Execute only queues them
        /// and never inspects their outcome.
        /// </summary>
        private readonly ITaskProcessor _installationProcessor;
        private readonly IAgentInstaller _installer;
        private readonly IInstalledProductSearcherFactory _globalSearcherFactory;
        /// <summary>
        /// Decides which computers the third pass deploys to.
        /// </summary>
        private readonly IAgentStatusByConfigResolver _agentStatusResolver;
        private readonly ILogWriter _logWriter;

        public InstallationManagementTask(IComputerRegistry globalComputerRegistry, ITaskProcessor installationProcessor, IAgentInstaller agentInstaller, IInstalledProductSearcherFactory productSearcherFactory, IAgentStatusByConfigResolver agentStatusResolver, ILogWriter logWriter) : base("Agent Installation Management", TaskType.UavrServer)
        {
            _installer = agentInstaller;
            _globalComputerRegistry = globalComputerRegistry;
            _installationProcessor = installationProcessor;
            _globalSearcherFactory = productSearcherFactory;
            _agentStatusResolver = agentStatusResolver;
            _logWriter = logWriter;
        }

        /// <summary>
        /// Returns Done on every path, including after a logged failure, so errors never change the
        /// status handed back to the task framework.
        /// </summary>
        public override TaskExecutionStatusEnum Execute()
        {
            try
            {
                // First pass: computers whose installation status is InstallationScheduled,
                // whatever their operation type.
                var computers = _globalComputerRegistry.GetFiltered(c => c.InstallInfo.State.Status == InstallationStatus.InstallationScheduled);
                foreach(var otmComputer in computers)
                    PerformRescheduledOperations(otmComputer);
                // Second pass: failed computers. The registry is filtered again after the first
                // pass, so this result sees any state changes that pass made.
                computers = _globalComputerRegistry.GetFiltered(c => c.IsFailed);
                for(var i = 0; i < computers.Length; i++)
                {
                        var computer = computers[i];
                        // Only failed computers with install info, a state and a recorded
                        // StartTime are retried; one with no start time is left as it is.
                        if(computer.InstallInfo != null && computer.InstallInfo.State != null)
                            if(computer.InstallInfo.State.StartTime.HasValue)
                                if(computer.InstallInfo.State.StartTime.HasValue)
                                    PerformFailedOperations(computer);
                }
                // Third pass: agents the resolver reports as both outdated and enabled; an
                // outdated but disabled agent is skipped.
                computers = _globalComputerRegistry.GetFiltered(c => _agentStatusResolver.IsAgentOutDated(c.State) && _agentStatusResolver.IsAgentEnabled(c.State));
                for(var i = 0; i < computers.Length; i++)
                {
                        var computer = computers[i];
                        PerformAgentDeployment(computer);
                }
                // Cleanup and Save run only when all three passes finish without an exception
                // escaping to the catch below.
                _globalComputerRegistry.ClearOrfan();
                _globalComputerRegistry.Save();
            }
            catch(Exception ex)
            {
                ConfigurationLogger.Error(string.Format("An error occurred during {0} execution", this), ex);
            }
            return TaskExecutionStatusEnum.Done;
        }

        /// <summary>
        /// Queues a fresh installation for an outdated agent. An offline machine is skipped with no
        /// state change, so a later run can pick it up again if it still matches the filter. Only
        /// the NewInstallation and Upgrade operation types queue anything; an UnInstall state is
        /// ignored here.
        /// </summary>
        private void PerformAgentDeployment(IComputer computer)
        {
            try
            {
                if(!RemoteComputerInspector.CheckOnline(computer.InstallInfo.Settings.ComputerName))
                    return;
                var state = computer.InstallInfo.State;
                if((state.Type == InstallationOperationType.NewInstallation) ||
                   (state.Type == InstallationOperationType.Upgrade))
                {
                    InstallationTaskLogger.Info("Agent deployment task will be executed for {0}.",
                        new[] {computer});
                    _installationProcessor.EnqueueTask(
                        new InstallationTask(computer, _installer, _globalSearcherFactory, _logWriter));
                }
            }
            catch(Exception ex)
            {
                InstallationTaskLogger.Error(string.Format("Agent deployment task failed for {0}.", computer), ex);
            }
        }

        /// <summary>
        /// Retries a failed operation by queuing a task that matches the recorded operation type.
        /// Unlike the scheduled path, an offline computer is simply skipped and keeps its failed
        /// state. Operation types other than the three named cases fall out of the switch and queue
        /// nothing.
        /// </summary>
        private void PerformFailedOperations(IComputer computer)
        {
            try
            {
                if(!RemoteComputerInspector.CheckOnline(computer.InstallInfo.Settings.ComputerName))
                    return;
                var installationStatus = computer.InstallInfo.State.Type;
                switch(installationStatus)
                {
                    case InstallationOperationType.NewInstallation:
                    case InstallationOperationType.Upgrade:
                        InstallationTaskLogger.Info("Failed agent deployment task will be retried for {0}.",
                            new[] {computer});
                        _installationProcessor.EnqueueTask(
                            new InstallationTask(computer, _installer, _globalSearcherFactory, _logWriter));
                        break;
                    case InstallationOperationType.UnInstall:
                        InstallationTaskLogger.Info("Failed agent undeployment task will be retried for {0}.",
                            new[] {computer});
                        _installationProcessor.EnqueueTask(
                            new UnInstallationTask(computer, _installer, _globalSearcherFactory, _logWriter));
                        break;
                }
            }
            catch(Exception ex)
            {
                InstallationTaskLogger.Error(string.Format("Agent deployment task failed for {0}.", computer), ex);
            }
        }

        /// <summary>
        /// Starts operations whose status is InstallationScheduled. An offline computer has its
        /// scheduled operation failed with the ComputerOffline message instead of being left
        /// pending. An online computer gets an InstallationTask for NewInstallation or Upgrade, or
        /// an UnInstallationTask for UnInstall.
        /// </summary>
        private void PerformRescheduledOperations(IComputer computer)
        {
            try
            {
                var state = computer.InstallInfo.State;
                if(!RemoteComputerInspector.CheckOnline(computer.InstallInfo.Settings.ComputerName))
                {
                    // The status is checked again here rather than taken on trust from the filter,
                    // because the snapshot was taken before the earlier computers in the loop were
                    // handled.
                    if(state.Status == InstallationStatus.InstallationScheduled)
                        computer.InstallInfo.Fail(InstallationMessages.ComputerOffline);
                    return;
                }
                if(state.Status == InstallationStatus.InstallationScheduled)
                {
                    if((state.Type == InstallationOperationType.NewInstallation) ||
                       (state.Type == InstallationOperationType.Upgrade))
                    {
                        InstallationTaskLogger.Info("Scheduled agent deployment task will be executed for {0}.",
                            new[] {computer});
                        _installationProcessor.EnqueueTask(
                            new InstallationTask(computer, _installer, _globalSearcherFactory, _logWriter));
                    }
                    else if(state.Type == InstallationOperationType.UnInstall)
                    {
                        InstallationTaskLogger.Info("Scheduled agent undeployment task will be executed for {0}.",
                            new[] {computer});
                        _installationProcessor.EnqueueTask(
                            new UnInstallationTask(computer, _installer, _globalSearcherFactory, _logWriter));
                    }
                }
            }
            catch(Exception ex)
            {
                // Errors are logged per computer, so the calling loop goes on with the next one.
                InstallationTaskLogger.Error(string.Format("Agent deployment task failed for {0}.", computer), ex);
            }
        }
    }
}
