/*
 * Container workflow that wraps the base execution in an inter-process watchdog signalling
 * collection status, then refreshes the component status. Execute is sealed, so this order holds
 * for derived types: base work runs while the watchdog exists, the watchdog is disposed, and only
 * then is the status updater called. If base.Execute throws, the watchdog is still disposed but
 * UpdateStatus is skipped.
 */
using Ellavan.Auditing.Workflow;
using System;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services;
using Ellavan.AuditCoreHelpers.DataCollectionStatus;
using Ellavan.Common.ComponentStatus;
using Ellavan.Common.Services.Threading;
using Ellavan.AuditCoreHelpers;

namespace Ellavan.Auditing.Workflow
{
    public class StatusContainerWokflow : ContainerWorkflowExecutionManager
    {
        private readonly ISubsystemCollectionStatusWriter _statusManager;
        private readonly string _statusDirectory;
        private IComponentStatusUpdater _updater;

        public StatusContainerWokflow(Guid containerId, Guid auditedSystemId, string subsystemName, string statusDirectory, TimeSpan timeout)
            : base(containerId, auditedSystemId, subsystemName, statusDirectory, timeout)
        {
            _statusManager = new SubsystemCollectionStatusManager(containerId, auditedSystemId, subsystemName);
            _statusDirectory = statusDirectory;
        }
                
        /// <summary>
        /// Created on first access and cached, reading component status from the status directory
        /// passed to the constructor.
        /// </summary>
        private IComponentStatusUpdater Updater
        {
            get
            {
                return _updater ?? 
                    (_updater = ComponentStatusUpdaterFactory.CreateStatusUpdater(
                        ContainerId,
                        AuditedSystemId,
                        SubsystemName,
                        new DirectoryComponentStatusReader(ContainerId, CommonContainerConfiguration.ScopeCommonSettings, _statusDirectory)
                    ));
            }
        }
               
        public override sealed void Execute()
        {
            using (var watchdog = new InterProcessWatchdog(new AuditCoreDataCollectionStatusSignal(_statusManager)))
                base.Execute();

            Updater.UpdateStatus();
        }
    }
}
