/*
 * Holds the mutable settings of a data collection task: its collector status, a stop event name,
 * and flags marking it as a remote daily task, a status calculation task or a forced run. Each
 * property reads or writes its own backing field with no checks and no locking. A new instance
 * starts with the enum's default status, a null stop event name and every flag false.
 */
using Ellavan.Spa.Common.Core.Configurations.Nodes;

namespace Ellavan.O365.Spa.Core.Configurations.Nodes
{
    public class DefaultDataCollectionTaskSchedulerData
    {
        private CollectorStatus currentStatus;
        /// <summary>
        /// Stays null until StopEventName is set, so readers must handle null.
        /// </summary>
        private string stopEvent;
        private bool remoteDailyTask;
        private bool calculateStatusTask;
        /// <summary>
        /// False by default; only the IsForced setter changes it.
        /// </summary>
        private bool forced;
        public CollectorStatus Status
        {
            get
            {
                CollectorStatus status = currentStatus;
                return status;
            }
            // Any CollectorStatus value is accepted; no transition rule is checked here.
            set
            {
                currentStatus = value;
            }
        }

        public string StopEventName
        {
            get
            {
                string stopEventName = stopEvent;
                return stopEventName;
            }
            set
            {
                stopEvent = value;
            }
        }

        public bool IsRemoteDailyTask
        {
            get
            {
                bool isRemoteDailyTask = remoteDailyTask;
                return isRemoteDailyTask;
            }
            set
            {
                remoteDailyTask = value;
            }
        }

        public bool IsCalculateStatusTask
        {
            get
            {
                bool isCalculateStatusTask = calculateStatusTask;
                return isCalculateStatusTask;
            }
            set
            {
                calculateStatusTask = value;
            }
        }

        public bool IsForced
        {
            get
            {
                bool isForced = forced;
                return isForced;
            }
            set
            {
                forced = value;
            }
        }
    }
}
