/*
 * Declares one container's configuration, identified by Guid, grouping reporting, state-in-time
 * and audited-system settings together with a sequence of scope settings.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces
{
    using System;
    using System.Collections.Generic;

    public interface IContainerConfiguration
    {
        Guid Id { get;  }

        IReportingSettings Reporting { get; }

        IStateInTimeSettings StateInTime { get; }

        IAuditSystemCommonSettings AuditSystem { get; }

        IEnumerable<IScopeCommonSettings> Scopes { get;  }      
    }
}
