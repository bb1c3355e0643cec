/*
 * Wraps a replaceable inner deferred task, so the scheduler keeps one task object while the work
 * it runs can change. SetNextTask swaps the target, and IsReady and Perform forward to whichever
 * target is current. The wrapper itself is always enabled.
 */
namespace UAVRServer.Tasks.SafeChangeableTask {
    using System;
    using System.Diagnostics;
    using TaskLib;
    using UAVR;
    using UAVR.Common;

    internal class SafeChangeableTask : BaseDeferedTask {
        private BaseDeferedTask m_task;

        private readonly ILogger m_logger;

        public SafeChangeableTask(ILogger logger, String taskID, TaskType taskType)
            : base(logger, taskID, taskType, ServerEngineConfiguration.Instance.RegistryBasedTaskEnabledCheckInteval) {
            m_logger = logger;
        }

        public override Boolean Enabled {
            get {
                return true;
            }
        }

        public Boolean SetNextTask(BaseDeferedTask task) {
            m_logger.Debug("SafeChangeableTask received next task, will apply after current finish work");
            if (m_task != null) {
                m_logger.Debug("Current task is {0}({1}), will be disposed", m_task.TaskType, m_task.TaskID);
            }
            m_logger.Debug("Current task is {0}({1}), will be disposed", task.TaskType, task.TaskID);
            m_task = task;
            return true;
        }

        protected override bool Perform() {
            m_logger.Debug("Perform() - current task {0}({1}) will be executed", m_task.TaskType, m_task.TaskID);
            Boolean res = true;
            try {
                // The target is read once into a local variable, so a SetNextTask call made during
                // execution takes effect on the next Perform.
                BaseDeferedTask taskForExecute = m_task;
                if (taskForExecute != null)
                {
                    // Only a Failed status yields false. Exceptions from the inner task are
                    // swallowed and leave the result true.
                    if (taskForExecute.Execute() == TaskExecutionStatusEnum.Failed)
                        res = false;
                }
            } catch (Exception) { }
            m_logger.Debug("SafeChangeableTask - current task {0}({1}) execution complete", m_task.TaskType, m_task.TaskID);
            return res;
        }

        public override Boolean IsReady {
            get {
                // The wrapper is not ready until a target has been set.
                return m_task != null && m_task.IsReady;
            }
        }
    }
}
