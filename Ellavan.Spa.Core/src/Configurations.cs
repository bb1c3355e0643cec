// Written from its callers (147 SitCollector, SitCollectorFactory, Host and Container parameters;
// 171 ConfigurationService, ConfigurationSynchronizer): the per managed object settings of the
// on-premises SharePoint auditor and the host item settings of its service.
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Services.Interfaces;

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
        /// <summary>The configuration file of the item's instance services, which the host's WCF clients read (172).</summary>
        string ProviderConfigFile { get; }

        // The instance's audit settings (171, 147's usage-statistics collector); ManagedObjectSettings
        // (Audit/ManagedObjectSettings.cs) holds them.

        /// <summary>Site collections left out of view audit.</summary>
        HashSet<string> ExcludedViewSiteCollections { get; }
        /// <summary>The omission rules made in the console.</summary>
        HashSet<Ellavan.SharePoint.Audit.Services.Interfaces.Omits.OmitRule> ExcludedUIOmits { get; }
        /// <summary>Events of these ids are not written to the health log.</summary>
        HashSet<int> ExcludedEventLogIds { get; }
        Ellavan.Spa.Services.Interfaces.CommonConfiguration CommonConfiguration { get; set; }
        /// <summary>The audit-item tree the instance keeps; FlushAuditConfiguration stores it.</summary>
        Ellavan.Spa.Services.Interfaces.AuditConfiguration AuditConfiguration { get; set; }
        Ellavan.Spa.Services.Interfaces.AuditConfiguration RealTimeConfiguration { get; set; }
        Ellavan.Spa.Services.Interfaces.DeliverySettings DeliverySettings { get; set; }
        /// <summary>The file the SharePoint-side event receiver reads its connection from.</summary>
        string EventReceiverConfigFile { get; }
        /// <summary>Stores the settings.</summary>
        void FlushAuditConfiguration();
        /// <summary>Reads the stored settings again.</summary>
        void UpdateConfiguration();
        /// <summary>The configuration file the instance's own WCF services load (171 CustomServiceHost).</summary>
        string ServiceConfigFile { get; }
        /// <summary>The credentials the instance's state-in-time collector impersonates (171 SitInstanceManager).</summary>
        Ellavan.Spa.Common.Account Account { get; }
        /// <summary>Throws when the settings cannot be used (171 SynchronizationTask).</summary>
        void ValidateConfiguration();
    }

    /// <summary>
    /// The settings of one host item of the Spa service (kept by the host configuration manager
    /// under its HostItemKey; 171 and 172 keep it in HostConfigurationManager, hence its base). Its
    /// members are those its service-side callers read.
    /// </summary>
    public class SpaServiceConfiguration : Ellavan.Spa.Common.Core.Configurations.HostItemConfiguration<Ellavan.Spa.Common.Core.Configurations.HostItemKey>
    {
        /// <summary>For the XML store of the host configuration manager (141), which reads the key back.</summary>
        public SpaServiceConfiguration()
            : base(new Ellavan.Spa.Common.Core.Configurations.HostItemKey())
        {
        }

        public SpaServiceConfiguration(Ellavan.Spa.Common.Core.Configurations.HostItemKey key)
            : base(key)
        {
        }

        /// <summary>The farm the item is imported to; Guid.Empty while it is not.</summary>
        public Guid FarmId { get; set; }

        /// <summary>The name of the item's instance service (171 names its host and its events by it).</summary>
        public string ServiceName { get; set; }
    }
}
