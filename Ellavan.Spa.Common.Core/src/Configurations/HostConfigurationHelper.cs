/*
 * Collects per-item parameters and report settings from the managed object nodes of a
 * configuration tree. GetManagedObjectParameters walks each managed object node, asks the caller's
 * factory for its collector node, and keys every item of the requested type by container name,
 * item value and item id. Node lifetimes are handled at each level: wrappers and item lists are
 * disposed as the walk proceeds, and the top-level node collection is disposed when it ends. If
 * the walk fails, the nodes already handed to the collected parameters are disposed.
 * GetManagedObjectReportConfigurations builds one ReportConfiguration per managed object name
 * through GetReportConfiguration.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using System.Linq;

namespace Ellavan.Spa.Common.Core.Configurations
{
	public static class HostConfigurationHelper
	{
		/// <summary>
		/// Returns a dictionary whose values each own a fresh node from managedObjectNodeFactory,
		/// so the caller must dispose them; the wrapped node used during the walk is separate and
		/// disposed here.
		/// </summary>
		public static IDictionary<HostItemKey, ManagedObjectParameters<TManagedObjectNode>> GetManagedObjectParameters<TManagedObjectNode>(IConfigurationRootNode configurationRootNode, string itemNodeType, Func<IACNode, TManagedObjectNode> managedObjectNodeFactory, Func<TManagedObjectNode, IACNode> collectorNodeFactory, ConfigurationHelper configurationHelper, string[] managedObjectIds = null)
			where TManagedObjectNode:class, IManagedObjectNode
		{
			if (configurationRootNode == null)
			{
				throw new ArgumentNullException("configurationRootNode");
			}
			if (managedObjectNodeFactory == null)
			{
				throw new ArgumentNullException("managedObjectNodeFactory");
			}
			if (collectorNodeFactory == null)
			{
				throw new ArgumentNullException("collectorNodeFactory");
			}
            Dictionary<HostItemKey, ManagedObjectParameters<TManagedObjectNode>> managedObjectParametersDictionary = new Dictionary<HostItemKey, ManagedObjectParameters<TManagedObjectNode>>();
			// With explicit ids the query is materialised by ToList, so the finally block disposes
			// the same node instances the loop used rather than re-running the lookup.
			IEnumerable<IACNode> managedObjectNodes = ((managedObjectIds != null) ? (from id in managedObjectIds
				select configurationRootNode.GetManagedObjectNode(id)).ToList() : configurationRootNode.GetManagedObjectNodes());
			try
			{
				foreach (IACNode managedObjectNode in managedObjectNodes)
				{
					using (ResourceWrapper<TManagedObjectNode> wrapper = new ResourceWrapper<TManagedObjectNode>(managedObjectNodeFactory(managedObjectNode), true))
					{
						using (IACNode collectorNode = collectorNodeFactory(wrapper.Get()))
						{
							// A managed object without a collector node contributes no items.
							if (collectorNode != null)
							{
								using (CollectorNode2 collectorNode2 = new CollectorNode2(collectorNode , false))
								{
									ICollection<IACNode> itemNodes = NodeUtils.GetItemNodesByType(collectorNode2, itemNodeType);
									try
									{
										foreach (IACNode item in itemNodes)
										{
											using (CollectorItemNode2 itemNode = new CollectorItemNode2(item, false))
											{
												HostItemKey key = new HostItemKey
												{
													ContainerId = wrapper.Get().ManagedObjectName,
													ItemValue = itemNode.ItemValue,
													ItemId = itemNode.ItemId
												};
												// Only the first item for a key is kept; later ones
												// just set HasDublicateItem on that entry, e.g. two
												// items with the same container, value and id give
												// one entry flagged as duplicate.
												if (managedObjectParametersDictionary.ContainsKey(key))
												{
													managedObjectParametersDictionary[key].HasDublicateItem = true;
													continue;
												}
												Account account = configurationHelper.GetAccount(itemNode);
												// The factory is called again here so the stored
												// parameters hold their own node, independent of the
												// wrapper disposed at the end of this iteration.
												managedObjectParametersDictionary.Add(key, new ManagedObjectParameters<TManagedObjectNode>(managedObjectNodeFactory(managedObjectNode), account, itemNode.ItemValue));
											}
										}
									}
									finally
									{
										Utils.Dispose(itemNodes, false);
									}
								}
							}
						}
					}
				}
				return managedObjectParametersDictionary;
			}
			catch
			{
				// On any failure the nodes already given to collected entries are released before
				// rethrowing, since the caller never receives the dictionary.
				Utils.Dispose<TManagedObjectNode>(from parameters in managedObjectParametersDictionary select parameters.Value.ManagedObjectNode, false);
				throw;
			}
			finally
			{
				Utils.Dispose(managedObjectNodes, false);
			}
		}

		/// <summary>
		/// Keys are managed object names; two nodes with the same name make Dictionary.Add throw
		/// ArgumentException.
		/// </summary>
		public static IDictionary<string, ReportConfiguration> GetManagedObjectReportConfigurations(IConfigurationRootNode configurationRootNode)
		{
			if (configurationRootNode == null)
			{
				throw new ArgumentNullException("configurationRootNode");
			}
			Dictionary<string, ReportConfiguration> dictionary = new Dictionary<string, ReportConfiguration>();
			ICollection<IACNode> managedObjectNodes = configurationRootNode.GetManagedObjectNodes();
			try
			{
				IEnumerator<IACNode> enumerator = managedObjectNodes.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						// Each node is wrapped from its ShallowCopy and the wrapper is disposed
						// per iteration, while the source collection is disposed in the outer
						// finally.
						using (ManagedObjectNode2 managedObjectNode = new ManagedObjectNode2(enumerator.Current.ShallowCopy(), true))
						{
							dictionary.Add(managedObjectNode.ManagedObjectName, GetReportConfiguration(managedObjectNode));
						}
					}
					return dictionary;
				}
				finally
				{
					enumerator.Dispose();
				}
			}
			finally
			{
				Utils.Dispose(managedObjectNodes, false);
			}
		}

		/// <summary>
		/// A new ConfigurationHelper is created per call and fills a default ReportConfiguration
		/// from the node.
		/// </summary>
		public static ReportConfiguration GetReportConfiguration(IManagedObjectNode node)
		{
			ReportConfiguration config = new ReportConfiguration();
			ConfigurationHelper configurationHelper = new ConfigurationHelper();
			configurationHelper.Load(node, config);
			return config;
		}

		public static string GetProductShortTermPath(IConfigurationRootNode rootNode, IProductInfo productInfo)
		{
			// The path is built from the repository path resolved through
			// ProductConfigurationHelper.DataPathResolver plus the sub-product name; rootNode is
			// not read.
			return CommonConfigurationHelper.GetProductDataPath(CommonConfigurationHelper.GetRepositoryConfiguration(ProductConfigurationHelper.DataPathResolver).Path, productInfo.SubProductName);
		}
	}
}
