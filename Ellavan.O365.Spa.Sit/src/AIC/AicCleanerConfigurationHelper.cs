/*
 * Reads the configuration used when cleaning up audited items: the container configuration from
 * the configuration server, the IDs of managed objects registered for the current product's audit
 * system, and the host configuration manager backed by an XML file. GetContainerToItemMap joins
 * two of these. It takes the container configuration from GetContainerConfiguration and a manager
 * such as the one from GetHostConfigurationManager. It groups host item keys by container ID,
 * keeping only the items the manager can still find.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Storage;
using Ellavan.Spa.Common.Sit.Config.Extractor;
using Ellavan.Spa.Common.Storage;

namespace Ellavan.O365.Spa.Sit.AIC
{
	internal class AicCleanerConfigurationHelper
	{
        private static readonly ILog _log = LogManager.GetCurrentClassLogger();
		public static Dictionary<Guid, Ellavan.Spa.Common.Sit.Config.ContainerConfiguration> GetContainerConfiguration(IConfigurationExtractor configurationExtractor)
		{
            // Both nodes are disposed as soon as the extractor returns, so the extraction has to
            // complete inside this block; only the returned dictionary outlives it.
            using (var confRootNode = new RootNode(ConfigServerFactory.GetInstance()))
            using (var configurationNode = confRootNode.GetConfigurationNode())
            {
                var rootNode = new ConfigurationRootNode2(configurationNode, false);
                return configurationExtractor.GetContainerConfiguration(rootNode);
            }
		}

		public static HashSet<Guid> GetContainers(IConfigurationRootNode configurationRootNode)
		{
			Throw.IfNull(configurationRootNode, "configurationRootNode");
			HashSet<Guid> hashSet = new HashSet<Guid>();
			foreach (IACNode managedObjectNode in configurationRootNode.GetManagedObjectNodes())
			{
				// The null-conditional chain gives null when either child is missing. A using
				// statement accepts null, so such managed objects are simply skipped.
				using (IACNode iACNode = managedObjectNode.CheckChildByName(Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.Name)?.CheckChildByName(ProductInfo.Get().AuditSystemId.ToString()))
				{
					if (iACNode != null)
					{
						using ManagedObjectNode2 managedObjectNode2 = new ManagedObjectNode2(managedObjectNode, false);
						// ManagedObjectName must parse as a GUID, or the Guid constructor throws
						// FormatException. The set absorbs repeated names.
						hashSet.Add(new Guid(managedObjectNode2.ManagedObjectName));
					}
				}
			}
			return hashSet;
		}

		public static Dictionary<string, HashSet<HostItemKey>> GetContainerToItemMap(Dictionary<Guid, Ellavan.Spa.Common.Sit.Config.ContainerConfiguration> containerConfigurationMap, IHostConfigurationManager<HostItemKey, InstanceConfiguration> configurationManager)
		{
			Dictionary<string, HashSet<HostItemKey>> dictionary = new Dictionary<string, HashSet<HostItemKey>>();
			foreach (Ellavan.Spa.Common.Sit.Config.ContainerConfiguration value in containerConfigurationMap.Values)
			{
				foreach (KeyValuePair<HostItemKey, Ellavan.Spa.Common.Sit.Config.ItemConfiguration> itemConfiguration2 in value.ItemConfigurationMap)
				{
					// Items unknown to the manager are only logged and left out. A container whose
					// items are all unknown gets no entry at all. Containers sharing an Id are
					// merged into one set.
					if (configurationManager.TryGetItemByKey(itemConfiguration2.Key) != null)
					{
						if (dictionary.ContainsKey(value.Id))
						{
							dictionary[value.Id].Add(itemConfiguration2.Key);
						}
						else
						{
							dictionary.Add(value.Id, new HashSet<HostItemKey> { itemConfiguration2.Key });
						}
					}
					else
                    {
						_log.Info("Container map host: " + itemConfiguration2.Key.ItemValue);
					}
				}
			}
			return dictionary;
		}

		public static HostConfigurationManager<HostItemKey, InstanceConfiguration> GetHostConfigurationManager(ILockPolicy lockPolicy)
		{
			using AutoLock autoLock = new AutoLock(lockPolicy);
			string hostConfigurationFileName = ProductConfigurationHelper.GetHostConfigurationFileName(ProductInfo.Get());
			ContextStorageDecorator<string, HostConfiguration<InstanceConfiguration>> storage = new ContextStorageDecorator<string, HostConfiguration<InstanceConfiguration>>(new XmlFileContextStorage<HostConfiguration<InstanceConfiguration>>(), hostConfigurationFileName);
			HostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigurationManager = new HostConfigurationManager<HostItemKey, InstanceConfiguration>(lockPolicy, storage);
			// Create runs only when the file is absent, so an existing host configuration is kept.
			// The manager is returned in both cases.
			if (!File.Exists(hostConfigurationFileName))
			{
				hostConfigurationManager.Create();
			}
			return hostConfigurationManager;
		}
	}
}
