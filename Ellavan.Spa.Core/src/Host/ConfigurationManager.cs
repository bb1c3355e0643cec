// Written from its callers (172 TaskService, BackgroundTaskManager, ServiceHostProxy, HostConfigurationSynchronizer)
// and modelled on its SharePoint Online twin (120 Ellavan.O365.Spa.Core.Configurations.ConfigurationManager):
// the per-item configuration folders of the on-premises SharePoint auditor under the managed objects
// configuration path. An item's folder holds the configuration file of its instance services
// (ProviderConfigFile), which the host's clients read their endpoints from.
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Storage;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
    public class ConfigurationManager : ManagedObjectConfigurationManager<IManagedObjectConfiguration, IManagedObjectNode, SpaServiceConfiguration>
    {
        /// <summary>The name of an item's instance-service configuration file in its folder.</summary>
        public const string ProviderConfigFileName = "SpaService.exe.config";

        public ConfigurationManager(string rootPath)
            : base(rootPath)
        {
        }

        public override int CurrentVersion => 0;

        public string GetProviderConfigFileName(SpaServiceConfiguration item)
        {
            return Path.Combine(GetItemDirectory(item), ProviderConfigFileName);
        }

        protected override IManagedObjectConfiguration CreateManagedObjectConfigurationContent(string path, IManagedObjectNode managedObject, SpaServiceConfiguration item, ILockPolicy lockPolicy)
        {
            return new ManagedObjectConfiguration(Path.Combine(path, ProviderConfigFileName), lockPolicy);
        }

        protected override IManagedObjectConfiguration GetManagedObjectConfigurationCore(IManagedObjectNode managedObject, SpaServiceConfiguration item, ILockPolicy lockPolicy, bool lazyLoading)
        {
            return new ManagedObjectConfiguration(GetProviderConfigFileName(item), lockPolicy);
        }

        protected override string GetItemName(SpaServiceConfiguration item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            return item.Key.ItemValue;
        }

        protected override string GetItemDirectory(SpaServiceConfiguration item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            return Path.Combine(RootPath, item.FolderName);
        }

        private sealed class ManagedObjectConfiguration : ManagedObjectSettings, IManagedObjectConfiguration
        {
            private readonly ILockPolicy m_lockPolicy;

            public ManagedObjectConfiguration(string providerConfigFile, ILockPolicy lockPolicy)
            {
                ProviderConfigFile = providerConfigFile;
                m_lockPolicy = lockPolicy ?? new NoLockPolicy();
            }

            public string ProviderConfigFile { get; }
            public HashSet<string> IncludedWebApplications { get; } = new HashSet<string>();
            public HashSet<string> ExcludedWebApplications { get; } = new HashSet<string>();
            public HashSet<string> IncludedSiteCollections { get; } = new HashSet<string>();
            public HashSet<string> ExcludedSiteCollections { get; } = new HashSet<string>();
            public HashSet<string> ExcludedSitSc { get; } = new HashSet<string>();
            public HashSet<string> ExcludedSitItemLocations { get; } = new HashSet<string>();
            public CustomAuditItems SelectedAuditItems { get; set; } = new CustomAuditItems();
            public void Lock() => m_lockPolicy.Lock();
            public void Unlock() => m_lockPolicy.Unlock();
        }
    }

    /// <summary>The host configuration file of the Spa services host and its lock (172 Program, StartUtils).</summary>
    public static class HostConfigurationManagerFactory
    {
        public static MutexLockPolicy GetDefaultLockPolicy()
        {
            return new MutexLockPolicy("SpaHostConfiguration");
        }

        public static string GetDefaultFileName()
        {
            return Ellavan.Spa.Common.Core.ProductConfigurationHelper.GetHostConfigurationFileName(ProductInfo.Get());
        }

        public static HostConfigurationManager<HostItemKey, SpaServiceConfiguration> Create(string fileName, ILockPolicy lockPolicy)
        {
            var storage = new ContextStorageDecorator<string, HostConfiguration<SpaServiceConfiguration>>(
                new XmlFileContextStorage<HostConfiguration<SpaServiceConfiguration>>(), fileName);
            return new HostConfigurationManager<HostItemKey, SpaServiceConfiguration>(lockPolicy, storage);
        }
    }
}

namespace Ellavan.Spa.Core
{
    /// <summary>The paths of the on-premises SharePoint auditor (the product-wide helper of 141 with this product's ProductInfo).</summary>
    public static class ProductConfigurationHelper
    {
        public static string GetManagedObjectsConfigurationPath()
        {
            return Ellavan.Spa.Common.Core.ProductConfigurationHelper.GetManagedObjectsConfigurationPath(ProductInfo.Get());
        }

        /// <summary>The product's installation folder, read under its root registry key (171 ServiceHostProxy, BackgroundTaskManager).</summary>
        public static string GetProductInstallationPath()
        {
            return Ellavan.Spa.Common.Core.ProductConfigurationHelper.GetProductInstallationPath(Ellavan.Spa.Common.Core.ProductConfigurationHelper.GetProductRootRegistryKey());
        }
    }
}
