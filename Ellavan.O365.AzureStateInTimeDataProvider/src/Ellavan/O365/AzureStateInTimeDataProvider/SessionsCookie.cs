/*
 * Holds session state keyed by monitoring plan and scope item, together with the time it was last
 * accessed.
 */
using System;

namespace Ellavan.O365.AzureStateInTimeDataProvider
{
    public class SessionsCookie 
    {
        private Guid monitoringPlanId;
        private Guid scopeItemId;
        /// <summary>
        /// DateTime.MinValue marks a cookie that has never been accessed.
        /// </summary>
        private DateTime lastAccessed = DateTime.MinValue;

        public SessionsCookie()
        {
        }

        public Guid MonitoringPlanId
        {
            get { return monitoringPlanId; }
            set { monitoringPlanId = value; }
        }

        public Guid ScopeItemId
        {
            get { return scopeItemId; }
            set { scopeItemId = value; }
        }

        public DateTime LastAccessed
        {
            get { return lastAccessed; }
            set { lastAccessed = value; }
        }
    }
}
