// Part of EllaVan.ChangeReporterConfigurator, missing from the tree and written from its callers, the
// change-reporter providers (090): one provider on one managed object, as the console hands it to the
// provider (its client proxy), and the managed object itself. Only the members the providers use.
using System;
using System.Collections.Generic;
using EllaVan.ChangeReporterProviderInterfaces;

namespace EllaVan.ChangeReporterConfigurator
{
    public class ManagedObject : IManagedObject
    {
        /// <summary>The name as the console passes it to providers (sessioninterfaces.Shared_Methods decodes it).</summary>
        public string Name { get; set; }
        public string DisplayName { get; set; }
        /// <summary>The name of the managed object's type (137 tells an organizational unit by it); empty where none is set.</summary>
        public string TypeName { get; set; } = string.Empty;
        /// <summary>The account the managed object's tasks run as.</summary>
        public string CurrentAccountName { get; set; }
        public string CurrentAccountPassword { get; set; }
        /// <summary>Each provider's configuration text for this managed object, by provider name.</summary>
        public Dictionary<string, string> ProviderConfigurations { get; } = new Dictionary<string, string>();
        /// <summary>The configuration the providers of the managed object share: its computers (089, ComputerCollectionConfigurator).</summary>
        public string SharedProviderConfiguration { get; set; } = string.Empty;
        /// <summary>The providers on the managed object (139 finds its own among them); each reference joins when made.</summary>
        public List<ProviderReference> ProviderReferences { get; } = new List<ProviderReference>();
    }

    public class ProviderReference : IChangeReporterProviderClientProxy2
    {
        private readonly ChangeReporterConfigurator configurator;
        private readonly ManagedObject managedObject;

        public ProviderReference(ChangeReporterConfigurator configurator, IChangeReporterProviderInterfaces providerInterfaces, ManagedObject managedObject)
        {
            this.configurator = configurator;
            this.managedObject = managedObject;
            ProviderInterfaces = providerInterfaces;
            managedObject.ProviderReferences.Add(this);
        }

        private string sharedProviderConfigurationOverride;

        /// <summary>The shared configuration (the computers) as this provider uses it (139): its own where set, else the managed object's.</summary>
        public string SharedProviderConfigurationOverride
        {
            get { return sharedProviderConfigurationOverride ?? managedObject.SharedProviderConfiguration; }
            set { sharedProviderConfigurationOverride = value; }
        }

        public IChangeReporterProviderInterfaces ProviderInterfaces { get; }

        public string ProviderName
        {
            get { return ProviderInterfaces.ProviderType.ProviderName; }
        }

        public string ProviderDisplayName
        {
            get { return ProviderInterfaces.ProviderType.ProviderDisplayName; }
        }

        /// <summary>The provider's place in the console; it is also its sessioninterfaces.eSessionProvider number.</summary>
        public int ProviderOrder { get; set; }

        public string ManagedObjectName
        {
            get { return managedObject.Name; }
        }

        public string ManagedObjectDisplayName
        {
            get { return managedObject.DisplayName; }
        }

        public IManagedObject ManagedObject
        {
            get { return managedObject; }
        }

        public object ChangeReporterConfigurator
        {
            get { return configurator; }
        }

        public string ProviderConfiguration
        {
            get
            {
                string text;
                return managedObject.ProviderConfigurations.TryGetValue(ProviderName, out text) ? text : string.Empty;
            }
            set { managedObject.ProviderConfigurations[ProviderName] = value; }
        }

        /// <summary>The provider's scheduled task for the managed object.</summary>
        public EllaVanLib.TaskScheduler.Task ScheduleTask
        {
            get { return ProviderInterfaces.Provider.ScheduleTask(this); }
        }

        /// <summary>The provider's licence and database information (093, 027 session importers).</summary>
        public sessioninterfaces.IChangeReporterProviderLicInfo ProviderLicInfo
        {
            get { return ProviderInterfaces as sessioninterfaces.IChangeReporterProviderLicInfo; }
        }

        /// <summary>Whether the provider implements T (156).</summary>
        public bool SupportsInterface<T>() where T : class
        {
            return SupportedInterface<T>() != null;
        }

        /// <summary>The provider's priority among the console's providers: its ProviderOrder (156).</summary>
        public int ProviderPriority
        {
            get { return ProviderOrder; }
        }

        /// <summary>The provider as one of the optional interfaces it may implement; null when it doesn't.</summary>
        public T SupportedInterface<T>() where T : class
        {
            return ProviderInterfaces as T;
        }

        /// <summary>The console's reporting database settings.</summary>
        public SQLReportingSettings SQLReportingSettings
        {
            get { return configurator.Configuration.Settings.SQLReportingSettings; }
        }

        public void Update()
        {
            configurator.OnProviderConfigurationUpdated(this);
        }

        public void UpdateProvider(object sender, EventArgs e)
        {
            ProviderInterfaces.Provider.Update(this, e);
        }
    }
}
