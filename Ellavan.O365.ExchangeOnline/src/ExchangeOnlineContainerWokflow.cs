using System;
using Ellavan.O365.ExchangeOnlineResources;

namespace Ellavan.O365.ExchangeOnline
{
    /// <summary>
    /// Missing from the tree; written from the container workflows that derive from it (111's admin
    /// audit log and snapshot uploader, 113's reporting and validation): the Exchange Online
    /// container workflow that carries the collector's instance name, as 113's
    /// StateInTimeContainerWorkflow passes it to CommonExchangeOnlineContainerWorkflow.
    /// </summary>
    public abstract class ExchangeOnlineContainerWokflow : CommonExchangeOnlineContainerWorkflow
    {
        protected ExchangeOnlineContainerWokflow(Guid containerId, string subsystemName, TimeSpan timeout)
            : base(containerId, CollectorResources.InstanceNamePrefix, subsystemName, timeout)
        {
        }
    }
}
