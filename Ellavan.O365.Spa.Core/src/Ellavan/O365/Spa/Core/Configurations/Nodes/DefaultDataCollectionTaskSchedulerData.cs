/*
 * Holds the settings for one scheduled data collection task: a collector status, a stop event name
 * and three flags. Each property only reads or writes its own private field, with no checks and no
 * link between the values. A fresh instance therefore starts with the default status value, a null
 * stop event name and all three flags false.
 */
using Ellavan.Spa.Common.Core.Configurations.Nodes;

namespace Ellavan.O365.Spa.Core.Configurations.Nodes
{
    public class DefaultDataCollectionTaskSchedulerData
    {
        /// <summary>
        /// Backing fields, one per property below. They are assigned only through those setters,
        /// and no value depends on another.
        /// </summary>
        private CollectorStatus currentStatus;
        private string stopEvent;
        private bool remoteDailyTask;
        private bool calculateStatusTask;
        private bool forced;
        public CollectorStatus Status
        {
            get
            {
                return currentStatus;
            }
            set
            {
                currentStatus = value;
            }
        }

        public string StopEventName
        {
            get
            {
                return stopEvent;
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
                return remoteDailyTask;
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
                return calculateStatusTask;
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
                return forced;
            }
            set
            {
                forced = value;
            }
        }
    }
}
