// Written from its callers (147 StateInTimeServiceProxy and ContainerCollectStatisticsManager, 172
// TaskService): the exception of a service host that did not answer its ping, missing from the
// tree.
using System;

namespace Ellavan.Spa.Common.Services
{
    public class PingServiceFailedException : Exception
    {
        public PingServiceFailedException(string message)
            : base(message)
        {
        }

        public PingServiceFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
