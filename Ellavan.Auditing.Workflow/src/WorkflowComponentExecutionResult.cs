/*
 * Serializable record of one component outcome: status, description, a UTC time and service
 * records. ToString renders status, description and the time as ISO 8601 text.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Time;
using System;
using System.Collections.Generic;

namespace Ellavan.Auditing.Workflow
{
    [Serializable]
    public class WorkflowComponentExecutionResult
    {
        private WorkflowComponentStatus _status;
        private string _description;
        /// <summary>
        /// Set when the object is created, not when Status is assigned, unless a caller sets Time.
        /// </summary>
        private DateTime _time = DateTime.UtcNow;
        /// <summary>
        /// Starts as an empty list; it is null only if the setter assigns null.
        /// </summary>
        private List<ServiceRecord> _serviceRecords = new List<ServiceRecord>();

        public WorkflowComponentExecutionResult ()
        {
        }

        public WorkflowComponentStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public DateTime Time
        {
            get { return _time; }
            set { _time = value; }
        }

        public List<ServiceRecord> ServiceRecords { get => _serviceRecords; set => _serviceRecords = value; }

        public override string ToString()
        {
            return string.Format("Status:{0}; Description:{1}; Time:{2};", Status, Description, DateTimeFunctions.DateTimeToIso8601String(Time));
        }
    }
}
