// Written from its callers (171 ConfigurationService, ConfigurationSynchronizer, the tasks,
// ServiceHostProxy; 147 StatisticsCollector, StatisticsConfigurationHelper): the audit settings of one
// instance that IManagedObjectConfiguration carries beside its scope lists: the common settings, the
// audit-item tree, the real-time tree, the delivery settings and the exclusions. They are kept in one
// XML file beside the item's provider configuration file, read when first asked for; with no such file
// name they live in memory only.
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Ellavan.SharePoint.Audit.Services.Interfaces.Omits;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
    public abstract class ManagedObjectSettings
    {
        public const string SettingsFileName = "ManagedObjectSettings.xml";

        private bool loaded;
        private HashSet<string> excludedViewSiteCollections = new HashSet<string>();
        private HashSet<OmitRule> excludedUIOmits = new HashSet<OmitRule>();
        private HashSet<int> excludedEventLogIds = new HashSet<int>();
        private CommonConfiguration commonConfiguration = new CommonConfiguration();
        private AuditConfiguration auditConfiguration = new AuditConfiguration(AuditConfiguration.GetCurrentVersion());
        private AuditConfiguration realTimeConfiguration = new AuditConfiguration(AuditConfiguration.GetCurrentVersion());
        private DeliverySettings deliverySettings = new DeliverySettings();

        /// <summary>The file the settings are kept in: beside the item's provider configuration file; null keeps them in memory.</summary>
        protected virtual string SettingsFile
        {
            get
            {
                var providerConfigFile = (this as IManagedObjectConfiguration)?.ProviderConfigFile;
                return string.IsNullOrEmpty(providerConfigFile) ? null : Path.Combine(Path.GetDirectoryName(providerConfigFile), SettingsFileName);
            }
        }

        public HashSet<string> ExcludedViewSiteCollections { get { EnsureLoaded(); return excludedViewSiteCollections; } }
        public HashSet<OmitRule> ExcludedUIOmits { get { EnsureLoaded(); return excludedUIOmits; } }
        public HashSet<int> ExcludedEventLogIds { get { EnsureLoaded(); return excludedEventLogIds; } }
        public CommonConfiguration CommonConfiguration { get { EnsureLoaded(); return commonConfiguration; } set { EnsureLoaded(); commonConfiguration = value; } }
        public AuditConfiguration AuditConfiguration { get { EnsureLoaded(); return auditConfiguration; } set { EnsureLoaded(); auditConfiguration = value; } }
        public AuditConfiguration RealTimeConfiguration { get { EnsureLoaded(); return realTimeConfiguration; } set { EnsureLoaded(); realTimeConfiguration = value; } }
        public DeliverySettings DeliverySettings { get { EnsureLoaded(); return deliverySettings; } set { EnsureLoaded(); deliverySettings = value; } }

        private void EnsureLoaded()
        {
            if (!loaded)
                UpdateConfiguration();
        }

        public virtual string EventReceiverConfigFile => SettingsFile == null ? null : Path.Combine(Path.GetDirectoryName(SettingsFile), "EventReceiver.config");

        /// <summary>The configuration file the instance's own services load their endpoints from: the item's provider configuration file.</summary>
        public string ServiceConfigFile => (this as IManagedObjectConfiguration)?.ProviderConfigFile;

        /// <summary>The account the instance's state-in-time collector impersonates (set by whoever hands the item's credentials in; not kept in the settings file).</summary>
        public Ellavan.Spa.Common.Account Account { get; set; }

        /// <summary>The settings must name the farm's central administration; otherwise the instance cannot reach SharePoint.</summary>
        public void ValidateConfiguration()
        {
            EnsureLoaded();
            if (string.IsNullOrEmpty(commonConfiguration?.CentralAdministrationUrl))
                throw new System.InvalidOperationException("The central administration URL of the farm is not set.");
        }

        public void FlushAuditConfiguration()
        {
            EnsureLoaded();
            var file = SettingsFile;
            if (file == null)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var data = new Data
            {
                ExcludedViewSiteCollections = excludedViewSiteCollections,
                ExcludedUIOmits = excludedUIOmits,
                ExcludedEventLogIds = excludedEventLogIds,
                CommonConfiguration = commonConfiguration,
                AuditConfiguration = auditConfiguration,
                RealTimeConfiguration = realTimeConfiguration,
                DeliverySettings = deliverySettings
            };
            using (var stream = File.Create(file))
                new DataContractSerializer(typeof(Data)).WriteObject(stream, data);
        }

        /// <summary>Reads the settings file when there is one; what it lacks keeps its current value.</summary>
        public void UpdateConfiguration()
        {
            loaded = true;
            var file = SettingsFile;
            if (file == null || !File.Exists(file))
                return;
            Data data;
            using (var stream = File.OpenRead(file))
                data = (Data)new DataContractSerializer(typeof(Data)).ReadObject(stream);
            excludedViewSiteCollections = data.ExcludedViewSiteCollections ?? excludedViewSiteCollections;
            excludedUIOmits = data.ExcludedUIOmits ?? excludedUIOmits;
            excludedEventLogIds = data.ExcludedEventLogIds ?? excludedEventLogIds;
            commonConfiguration = data.CommonConfiguration ?? commonConfiguration;
            auditConfiguration = data.AuditConfiguration ?? auditConfiguration;
            realTimeConfiguration = data.RealTimeConfiguration ?? realTimeConfiguration;
            deliverySettings = data.DeliverySettings ?? deliverySettings;
        }

        [DataContract(Name = "ManagedObjectSettings", Namespace = "")]
        private sealed class Data
        {
            [DataMember] public HashSet<string> ExcludedViewSiteCollections { get; set; }
            [DataMember] public HashSet<OmitRule> ExcludedUIOmits { get; set; }
            [DataMember] public HashSet<int> ExcludedEventLogIds { get; set; }
            [DataMember] public CommonConfiguration CommonConfiguration { get; set; }
            [DataMember] public AuditConfiguration AuditConfiguration { get; set; }
            [DataMember] public AuditConfiguration RealTimeConfiguration { get; set; }
            [DataMember] public DeliverySettings DeliverySettings { get; set; }
        }
    }

    /// <summary>The console-side settings of an instance: its data paths, read under its own lock.</summary>
    public interface IConsoleConfiguration : Ellavan.Spa.Common.Core.Configurations.ICommonConfiguration, Ellavan.Common.Sit.LockPolicy.ILockPolicy
    {
    }
}
