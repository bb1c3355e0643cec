// Written from its callers (147 SitCollector, SitCollectorFactory, Host and Container parameters;
// 171 ConfigurationService, ConfigurationSynchronizer): the per managed object settings of the
// on-premises SharePoint auditor and the host item settings of its service.
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Spa.Core.Audit;

namespace Ellavan.Spa.Core.Configurations
{
    /// <summary>
    /// Settings of one monitored farm: which web applications and site collections are audited or
    /// left out, and which locations state-in-time skips. Read under its own lock.
    /// </summary>
    public interface IManagedObjectConfiguration : ILockPolicy
    {
        HashSet<string> IncludedWebApplications { get; }
        HashSet<string> ExcludedWebApplications { get; }
        HashSet<string> IncludedSiteCollections { get; }
        HashSet<string> ExcludedSiteCollections { get; }
        /// <summary>Site collections left out of state-in-time only.</summary>
        HashSet<string> ExcludedSitSc { get; }
        /// <summary>Locations (urls) state-in-time does not enumerate.</summary>
        HashSet<string> ExcludedSitItemLocations { get; }
        /// <summary>The farm items chosen for audit; with no included site collections they are the state-in-time scope.</summary>
        CustomAuditItems SelectedAuditItems { get; set; }
    }

    /// <summary>
    /// The settings of one host item of the Spa service (kept by the host configuration manager
    /// under its HostItemKey). Its members are those its service-side callers read.
    /// </summary>
    public class SpaServiceConfiguration
    {
        /// <summary>The farm the item is imported to; Guid.Empty while it is not.</summary>
        public Guid FarmId { get; set; }
    }
}

namespace Ellavan.Spa.Core.Audit
{
    /// <summary>A farm object chosen for audit, by kind and url.</summary>
    public class CustomAuditItem
    {
        public Ellavan.SharePoint.Audit.Services.Interfaces.SharePointObjectType ObjectType { get; set; }

        public string Url { get; set; }
    }

    public class CustomAuditItems
    {
        public List<CustomAuditItem> Items { get; set; } = new List<CustomAuditItem>();
    }
}
