// Written from its caller (171 ConfigurationProxy, which derives from it): the settings of an instance
// seen through a proxy that hands every member to the configuration it wraps; setting the common
// settings goes through SetCommonConfiguration, which a subclass may check first.
using System.Collections.Generic;
using Ellavan.SharePoint.Audit.Services.Interfaces.Omits;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
    public class ManagedObjectConfigurationProxy : IManagedObjectConfiguration
    {
        private readonly IManagedObjectConfiguration configuration;

        public ManagedObjectConfigurationProxy(IManagedObjectConfiguration configuration)
        {
            this.configuration = configuration ?? throw new System.ArgumentNullException(nameof(configuration));
        }

        public HashSet<string> IncludedWebApplications => configuration.IncludedWebApplications;
        public HashSet<string> ExcludedWebApplications => configuration.ExcludedWebApplications;
        public HashSet<string> IncludedSiteCollections => configuration.IncludedSiteCollections;
        public HashSet<string> ExcludedSiteCollections => configuration.ExcludedSiteCollections;
        public HashSet<string> ExcludedSitSc => configuration.ExcludedSitSc;
        public HashSet<string> ExcludedSitItemLocations => configuration.ExcludedSitItemLocations;
        public CustomAuditItems SelectedAuditItems { get => configuration.SelectedAuditItems; set => configuration.SelectedAuditItems = value; }
        public string ProviderConfigFile => configuration.ProviderConfigFile;
        public HashSet<string> ExcludedViewSiteCollections => configuration.ExcludedViewSiteCollections;
        public HashSet<OmitRule> ExcludedUIOmits => configuration.ExcludedUIOmits;
        public HashSet<int> ExcludedEventLogIds => configuration.ExcludedEventLogIds;
        public CommonConfiguration CommonConfiguration { get => configuration.CommonConfiguration; set => SetCommonConfiguration(value); }
        public AuditConfiguration AuditConfiguration { get => configuration.AuditConfiguration; set => configuration.AuditConfiguration = value; }
        public AuditConfiguration RealTimeConfiguration { get => configuration.RealTimeConfiguration; set => configuration.RealTimeConfiguration = value; }
        public DeliverySettings DeliverySettings { get => configuration.DeliverySettings; set => configuration.DeliverySettings = value; }
        public string EventReceiverConfigFile => configuration.EventReceiverConfigFile;

        public void FlushAuditConfiguration() => configuration.FlushAuditConfiguration();

        public void UpdateConfiguration() => configuration.UpdateConfiguration();

        public string ServiceConfigFile => configuration.ServiceConfigFile;

        public Ellavan.Spa.Common.Account Account => configuration.Account;

        public void ValidateConfiguration() => configuration.ValidateConfiguration();

        public void Lock() => configuration.Lock();

        public void Unlock() => configuration.Unlock();

        protected virtual void SetCommonConfiguration(CommonConfiguration commonConfiguration)
        {
            configuration.CommonConfiguration = commonConfiguration;
        }
    }
}
