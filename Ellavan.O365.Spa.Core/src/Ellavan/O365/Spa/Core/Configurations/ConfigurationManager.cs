/*
 * Builds per-item managed object configurations from files under a root folder. Each item's folder
 * is RootPath joined with the item's FolderName, and a ManagedObjectConfigurationFactory made from
 * the node, that folder and the key's ItemValue produces the parameters. The main path validates
 * the parameters, builds them, constructs a ManagedObjectConfiguration under the lock policy and
 * returns it wrapped in a thread-safe decorator. Validation and the excluded event log lookup
 * reuse the same factory path on their own.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using System;
using System.IO;

namespace Ellavan.O365.Spa.Core.Configurations
{
    public class ConfigurationManager : ManagedObjectConfigurationManager<IManagedObjectConfiguration, IManagedObjectNode, HostItemConfiguration<HostItemKey>>
    {
        public ConfigurationManager(string rootPath)
            : base(rootPath)
        {
        }

        /// <summary>
        /// Creates managed object configuration
        /// </summary>
        protected override IManagedObjectConfiguration CreateManagedObjectConfigurationContent(string path, IManagedObjectNode managedObject, HostItemConfiguration<HostItemKey> item, ILockPolicy lockPolicy)
        {
            // The null check comes first because item.Key is read when building the factory; the
            // path passed in is used as given, not rebuilt from the item.
            if (item == null)
                throw new ArgumentNullException("item");
            return new ManagedObjectConfigurationFactory(managedObject, path, item.Key.ItemValue).CreateConfiguration(lockPolicy);
        }

        protected override IManagedObjectConfiguration GetManagedObjectConfigurationCore(IManagedObjectNode managedObject, HostItemConfiguration<HostItemKey> item, ILockPolicy lockPolicy, bool lazyLoading)
        {
            // BuildParameters rejects a null node and runs ValidateParameters on the node name and
            // item before any folder is read.
            var parameters = BuildParameters(managedObject, item);
            return CreateManagedObjectConfigurationCore(parameters, lockPolicy, lazyLoading);
        }

        /// <summary>
        /// Shared by the main and omits paths; lazyLoading is passed through unchanged, and only
        /// the constructor runs inside the lock.
        /// </summary>
        private static IManagedObjectConfiguration CreateManagedObjectConfigurationCore(ManagedObjectConfiguration.Parameters parameters, ILockPolicy lockPolicy, bool lazyLoading)
        {
            IManagedObjectConfiguration managedObjectConfigurationCore;
            using (new AutoLock(lockPolicy))
            {
                //lock stops data changes, earlier configuration is loaded and then old configuration might be overwritten during new configuration save
                managedObjectConfigurationCore = new ManagedObjectConfiguration(parameters, lockPolicy, lazyLoading);
            }
            //lock on managedObjectConfiguration is set for common configuration read only related methods
            //earlier configuration is valid on lock periods and no data changes can occure
            return new ManagedObjectConfigurationThreadSafeDecorator(managedObjectConfigurationCore, lockPolicy);
        }

        /// <summary>
        /// The same ItemValue that is handed to the factory as the item's identity.
        /// </summary>
        protected override string GetItemName(HostItemConfiguration<HostItemKey> item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            return item.Key.ItemValue;
        }

        /// <summary>
        /// Returns fixed version number since no configuration versions are used
        /// </summary>
        public override int CurrentVersion
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Validates given managed object configuration
        /// </summary>
        /// <param name="managedObject">managed object node</param>
        /// <param name="item">managed object item to verify configuration for</param>
        public void ValidateConfiguration(IManagedObjectNode managedObject, HostItemConfiguration<HostItemKey> item)
        {
            // Builds with NoLockPolicy and lazyLoading false so everything is loaded now, then
            // discards the object; failures come from the constructor or ValidateConfiguration.
            // Unlike BuildParameters, ValidateParameters is not run here.
            if (managedObject == null)
                throw new ArgumentNullException("azureNode");
            var config = new ManagedObjectConfiguration(GetItemParameters(managedObject, item), new NoLockPolicy(), false);
            config.ValidateConfiguration();
        }

        /// <summary>
        /// Builds path to folder containing item configuration based on given parameters
        /// </summary>
        protected override string GetItemDirectory(HostItemConfiguration<HostItemKey> itemKey)
        {
            if (itemKey == null)
                throw new ArgumentNullException("itemKey");
            // For example, RootPath "C:\cfg" and FolderName "A" give "C:\cfg\A".
            return Path.Combine(RootPath, itemKey.FolderName);
        }

        /// <summary>
        /// Builds the full parameter set only to read one field; a null item throws
        /// ArgumentNullException from GetItemDirectory before item.Key is read.
        /// </summary>
        public string GetExcludedEventLogFileName(IManagedObjectNode managedObject, HostItemConfiguration<HostItemKey> item)
        {
            var azureConfigurationRetriever = new ManagedObjectConfigurationFactory(managedObject, GetItemDirectory(item), item.Key.ItemValue);
            return azureConfigurationRetriever.BuildParameters().ExcludedEventLogFileName;
        }

        internal ManagedObjectConfiguration.Parameters BuildParameters(IManagedObjectNode managedObject, HostItemConfiguration<HostItemKey> item)
        {
            if (managedObject == null)
                throw new ArgumentNullException("azureNode");

            ValidateParameters(managedObject.ManagedObjectName, item);
            return GetAzureLogConfigurationParametersCore(managedObject, item);
        }

        /// <summary>
        /// Folder and item value come from the item, so item must be non-null; no validation is
        /// done here.
        /// </summary>
        private ManagedObjectConfiguration.Parameters GetAzureLogConfigurationParametersCore(IManagedObjectNode managedObject, HostItemConfiguration<HostItemKey> item)
        {
            var path = GetItemDirectory(item);
            var itemValue = item.Key.ItemValue;
            var retriever = new ManagedObjectConfigurationFactory(managedObject, path, itemValue);
            return retriever.BuildParameters();
        }

        /// <summary>
        /// Uses no managed object node and always loads lazily, then layers the omits decorator
        /// over the thread-safe one.
        /// </summary>
        public IManagedObjectConfiguration GetManagedObjectConfigurationOmits(HostItemConfiguration<HostItemKey> item, ILockPolicy lockPolicy)
        {
            IManagedObjectNode node = null;
            var parameters = GetAzureLogConfigurationParametersCore(node, item);
            var configuration = CreateManagedObjectConfigurationCore(parameters, lockPolicy, true);
            return new ManagedObjectConfigurationOmitsDecorator(configuration);
        }

        /// <summary>
        /// Same factory path as BuildParameters but without the null and ValidateParameters checks,
        /// which lets ValidateConfiguration report problems itself.
        /// </summary>
        internal ManagedObjectConfiguration.Parameters GetItemParameters(IManagedObjectNode managedObject, HostItemConfiguration<HostItemKey> item)
        {
            var itemValue = item.Key.ItemValue;

            var retriever = new ManagedObjectConfigurationFactory(managedObject, GetItemDirectory(item), itemValue);
            return retriever.BuildParameters();
        }
    }
}
