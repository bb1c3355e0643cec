/*
 * Exception for configuration read failures that also records which monitoring plan, if any, was
 * being read.
 */
using System;

namespace Ellavan.O365.Teams.Common.Configuration
{
    [Serializable]
    public class ConfigurationReadException : TeamsCollectorException
    {
        private string _monitoringPlanName;

        /// <summary>
        /// The cast to string selects the base constructor overload that takes a string rather than
        /// an Exception, so no inner exception is set.
        /// </summary>
        public ConfigurationReadException(string message, string monitoringPlanName) : base(message, (string)null)
        {
            SetMonitoringPlanName(monitoringPlanName);
        }

        public ConfigurationReadException(string message, Exception innerException, string monitoringPlanName = null) : base(message, innerException)
        {
            SetMonitoringPlanName(monitoringPlanName);
        }

        public string MonitoringPlanName
        {
            get { return _monitoringPlanName; }
        }

        private void SetMonitoringPlanName(string monitoringPlanName)
        {
            _monitoringPlanName = monitoringPlanName;
        }
    }
}
