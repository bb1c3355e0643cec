/*
 * Startup task that first runs the configuration action. Only if that finishes without an
 * exception does it queue the installation management, computer source update and agent status
 * tasks on the task processor, in that order. If configuration throws, nothing is queued and
 * Execute reports DELAYED instead of failing.
 */
using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.Threading;
using System.Timers;
using System.ServiceModel.Description;
using Ellavan.Auditor.DataProcessing.Update;
using Ellavan.UAVR.ConfigurationModel.Extensions.ConfigItem;
using Ellavan.UAVR.ConfigServer.Updates;
using Ellavan.UAVR.ServerLib;
using Ellavan.UAVR.ServerLib.Helpers;
using ServiceModelEx;
using Timer = System.Threading.Timer;
using Ellavan.UAVR.Common;
using Ellavan.Pelvevo.SessionInterfaces;
using Ellavan.Pelvevo.SessionInterfaces.Model;
using PELVEVOComponentsFactory = Ellavan.Pelvevo.SessionInterfaces.ComponentsFactory;

namespace UAVRServer
{
    public class StartServiceTask : TaskLib.ITask
    {
        /// <summary>
        /// All dependencies are stored as given, with no null checks; configurationAction runs
        /// again on each Execute call.
        /// </summary>
        public StartServiceTask(
            Action configurationAction,
            TaskLib.ITaskProcessor taskProcessor,
            TaskLib.ITask installationManagementTask,
            TaskLib.ITask computerSourceUpdateTask,
            TaskLib.ITask updateAgentsStatusTask,
            Ellavan.UAVR.Common.EventLog.ILogWriter logWriter)
        {
            m_configurationAction = configurationAction;
            m_taskProcessor = taskProcessor;
            m_installationManagementTask = installationManagementTask;
            m_computerSourceUpdateTask = computerSourceUpdateTask;
            m_updateAgentsStatusTask = updateAgentsStatusTask;
            m_logWriter = logWriter;
        }

        #region Overriden methods

        public TaskLib.TaskExecutionStatusEnum Execute()
        {
            if (!EnsureExecute(m_configurationAction))
                return TaskLib.TaskExecutionStatusEnum.DELAYED;

            // The tasks are only queued here, not run, and they are handed to the processor in
            // this order.
            m_taskProcessor.EnqueueTask(m_installationManagementTask);
            m_taskProcessor.EnqueueTask(m_computerSourceUpdateTask);
            m_taskProcessor.EnqueueTask(m_updateAgentsStatusTask);

            return TaskLib.TaskExecutionStatusEnum.SUCCESSFUL;
        }

        /// <summary>
        /// Turns any exception from the action into a false result, so Execute can return DELAYED
        /// instead of propagating it. The exception is always written to the trace log.
        /// </summary>
        private bool EnsureExecute(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception ex)
            {
                // An ArchivePathArgumentException only goes to the trace log; every other
                // exception also adds a common warning record to the event log.
                if (!(ex is Ellavan.UAVR.ServerLib.Configuration.ArchivePathArgumentException))
                {
                    m_logWriter.AppendRecord(
                        Ellavan.UAVR.Common.EventLog.EventsHelper.GetCommonWarningWithoutMoEvent(
                            Ellavan.UAVR.ServerLib.Properties.Resources.StartServiceTask_EnsureExecute));
                }
                UAVR.TraceService.CommonLogger.Warning(ex.ToString());
            }
            return false;
        }

        #endregion


        /// <summary>
        /// Runs the configuration; if it throws, Execute returns DELAYED.
        /// </summary>
        private readonly Action m_configurationAction;
        private readonly TaskLib.ITaskProcessor m_taskProcessor;
        private readonly TaskLib.ITask m_installationManagementTask;
        private readonly TaskLib.ITask m_computerSourceUpdateTask;
        private readonly TaskLib.ITask m_updateAgentsStatusTask;
        private readonly Ellavan.UAVR.Common.EventLog.ILogWriter m_logWriter;
    }
}
