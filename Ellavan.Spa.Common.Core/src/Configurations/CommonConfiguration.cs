/*
 * Builds an item's data folders from the repository path, the product name and the item's folder
 * name, and reads bulk settings from the root node's configuration. The path properties are not
 * cached and are worked out again on each access. Each read of DataPath loads the repository
 * configuration again through the helper, and every other path is built on top of DataPath. Lock
 * and Unlock hand off to the lock policy given at construction.
 */
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using System;
using System.IO;

namespace Ellavan.Spa.Common.Core.Configurations
{
	public class CommonConfiguration<TKey, TConfiguration> : ICommonConfiguration, ILockPolicy
		where TKey : class
		where TConfiguration : HostItemConfiguration<TKey>
	{
		private readonly IRootNode m_rootNode;

		private readonly TConfiguration m_itemConfiguration;

		private readonly string m_productName;

		private readonly ILockPolicy m_lockPolicy;

		/// <summary>
		/// Temp, SIT and Health folders all sit under DataPath; for example, DataPath R\P\F gives
		/// SitCollectStatusFilename R\P\F\Health\SitCollectionStatus.txt.
		/// </summary>
		public string TempDataPath => CommonConfigurationHelper.GetTempDataFolder(DataPath);

		public string SitDataPath => CommonConfigurationHelper.GetSitDataFolder(DataPath);

		public string SitCollectStatusFilename => CommonConfigurationHelper.GetSitCollectionStatusFilename(DataPath);

		public string ProviderStoreCacheDataPath => Path.Combine(DataPath, "CacheStore");

		/// <summary>
		/// The layout is repository path, then product name, then item folder: repository R,
		/// product P and folder F give R\P\F.
		/// </summary>
		public string DataPath => CommonConfigurationHelper.GetManagedObjectDataPath(RepositoryConfiguration.Path, m_itemConfiguration.FolderName, m_productName);

		public RepositoryConfiguration RepositoryConfiguration => GetRepositoryConfiguration();

		/// <summary>
		/// Creates and loads a new RepositoryConfiguration on each call, so every path property
		/// access goes back through the data path resolver.
		/// </summary>
		private RepositoryConfiguration GetRepositoryConfiguration() => CommonConfigurationHelper.GetRepositoryConfiguration(ProductConfigurationHelper.DataPathResolver);

		public string AuditArchiveDataPath => Path.Combine(TempDataPath, "AuditArchive");

		public string EmailTempDataPath => CommonConfigurationHelper.GetEmailDataFolder(TempDataPath);

		public string HealthDataPath => CommonConfigurationHelper.GetHealthDataFolder(DataPath);

		/// <summary>With a lock of its own (120 ConsoleConfiguration).</summary>
		public CommonConfiguration(IRootNode rootNode, TConfiguration itemConfiguration, string productName)
			: this(rootNode, itemConfiguration, productName, new Ellavan.Common.Sit.LockPolicy.MonitorResourceLock())
		{
		}

		/// <summary>
		/// rootNode and itemConfiguration are required, while productName and lockPolicy are stored
		/// as given.
		/// </summary>
		public CommonConfiguration(IRootNode rootNode, TConfiguration itemConfiguration, string productName, ILockPolicy lockPolicy)
		{
			if (rootNode == null)
			{
				throw new ArgumentNullException("rootNode");
			}
			if (itemConfiguration == null)
			{
				throw new ArgumentNullException("itemConfiguration");
			}
			m_rootNode = rootNode;
			m_itemConfiguration = itemConfiguration;
			m_productName = productName;
			m_lockPolicy = lockPolicy;
		}

		public AuditArchiveConfiguration GetAuditArchiveConfiguration()
		{
			AuditArchiveConfiguration result = null;
			// The root wrapper is disposed when the block ends, so the settings are read inside it
			// and only the result object leaves the block.
			using (ConfigurationRootNode2 root = new ConfigurationRootNode2(m_rootNode.GetConfigurationNode(), true))
			{
				result = new ConfigurationHelper().GetAuditArchiveConfiguration(root);
				// A stored count of zero or below, such as 0 or -3, is raised to 1, so callers get
				// at least one node per bulk.
				if (result.BulkNodeCount <= 0)
				{
					result.BulkNodeCount = 1;
				}
			}
			return result;
		}

		public int GetBulkActivityRecordCount()
		{
			int count = 0;
			using (ConfigurationRootNode2 root = new ConfigurationRootNode2(m_rootNode.GetConfigurationNode(), true))
			{
				count = new ConfigurationHelper().GetBulkActivityRecordCount(root);
			}
			// Uses the same floor as the audit archive count: zero or a negative value becomes 1,
			// and positive values pass through unchanged.
			if (count <= 0)
			{
				return 1;
			}
			return count;
		}

		public void Lock()
		{
			m_lockPolicy.Lock();
		}

		public void Unlock()
		{
			m_lockPolicy.Unlock();
		}

		protected IRootNode GetRootNode()
		{
			return m_rootNode;
		}
	}
}
