/*
 * Holds the polling settings that ServicePollClient reads: by default 5 s between resends of a
 * busy request, with an overall limit of one day.
 */
using System;

namespace Ellavan.Common.Messaging.Client
{
    public class ServiceRequestOptions
    {
        /// <summary>
        /// A negative value makes ServicePollClient skip the sleep and resend immediately.
        /// </summary>
        TimeSpan m_pollingInterval = TimeSpan.FromSeconds(5.0);
        /// <summary>
        /// It is converted to int milliseconds, so it has to stay below about 24.8 days.
        /// </summary>
        TimeSpan m_operationTimeout = TimeSpan.FromDays(1);

        public TimeSpan PollingInterval
        {
            get { return m_pollingInterval; }
            set { m_pollingInterval = value; }
        }

        public TimeSpan OperationTimeout
        {
            get { return m_operationTimeout; }
            set { m_operationTimeout = value; }
        }
    }
}
