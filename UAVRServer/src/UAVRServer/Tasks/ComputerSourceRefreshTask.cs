/*
 * Runs as a scheduled task that first persists managed-object state, then refreshes every object's
 * computer collection, then updates monitored-item statuses. Any exception from these steps is
 * logged and written to the event log as a warning. The task reports Completed whether or not the
 * steps succeeded.
 */
using static UAVR.TraceService;
using Ellavan.UAVR.Common.EventLog;
using TaskLib;
using UavrServer.ManagedObjectManagement;
using UAVRServer;

namespace UavrServer.Tasks
{
    public class ComputerSourceRefreshTask : BaseTask
    {
        #region Private fields

        private readonly ManagedObjectCollection m_MoCollection;
        private readonly ILogWriter logWriter;

        #endregion

        #region Constructors

        public ComputerSourceRefreshTask(ManagedObjectCollection moCollection, ILogWriter logWriter)
            : base("Computer Source Refreshing Task", TaskLib.TaskType.WindowsComputerRefreshingTask)
        {
            m_MoCollection = moCollection;
            this.logWriter = logWriter;
        }

        #endregion

        #region Overrides of BaseTask

        /// <summary>
        /// The three calls run in sequence, so an exception in SaveState skips the refresh and the
        /// monitored-item update for that run.
        /// </summary>
        public override TaskLib.TaskExecutionStatusEnum Execute()
        {
            try
            {
                m_MoCollection.SaveState();
                m_MoCollection.RefreshComputerStatus();
                m_MoCollection.UpdateMonitoredItems();
            }
            catch (System.Exception ex)
            {
                ConfigurationLogger.Error($"Could not perform computer source refreshing with parameters:{ToString()}", ex);
                // The warning record carries no managed-object name, and its text includes the
                // exception message.
                logWriter.AppendRecord(EventsHelper.GetCommonWarningWithoutMoEvent(string.Format(StringResources.UnableToUpdateConfiguration, ex.Message)));
            }
            // A failure shows only in the logs and the event record, never in the returned status.
            return TaskLib.TaskExecutionStatusEnum.Completed;
        }

        #endregion
    }
}
