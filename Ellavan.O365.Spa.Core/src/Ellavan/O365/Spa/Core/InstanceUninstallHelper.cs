/*
 * Removes an instance's stored traces during uninstall. It deletes the instance's managed-object
 * configuration through the configuration manager and recursively deletes its health-data folder.
 * That folder's path is derived from the repository configuration, the instance's folder name and
 * the product's sub-product name. The two public methods are independent of each other and can be
 * called separately.
 */
using System;
using System.Globalization;
using Common.Logging;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.Common.DataPathResolver;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.O365.Spa.Core
{
    public class InstanceUninstallHelper
    {
        private readonly string managedObjectName;
        private readonly InstanceConfiguration configuration;
        private readonly IDataPathResolver dataPathResolver;
        private readonly ConfigurationManager configurationManager;

        public InstanceUninstallHelper(string managedObjectName, InstanceConfiguration configuration, ConfigurationManager configurationManager, IDataPathResolver dataPathResolver)
        {
            // managedObjectName, configuration and dataPathResolver must be non-null.
            // configurationManager is stored without a check and is used only by
            // DeleteManagedObjectConfiguration.
            if (managedObjectName == null)
            {
                throw new ArgumentNullException(nameof(managedObjectName));
            }

            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            if (dataPathResolver == null)
            {
                throw new ArgumentNullException("dataPathResolver");
            }

            this.managedObjectName = managedObjectName;
            this.configuration = configuration;
            this.dataPathResolver = dataPathResolver;
            this.configurationManager = configurationManager;
        }

        private static readonly ILog logger = LogManager.GetCurrentClassLogger();

        public void DeleteManagedObjectConfiguration()
        {
            // Logs the instance's key ItemValue and ContainerId, then hands the delete to the
            // configuration manager under the stored managed object name.
            logger.InfoFormat(CultureInfo.InvariantCulture, "Deleting instance configuration {0}, id={1} ...", new object[] { this.configuration.Key.ItemValue, this.configuration.Key.ContainerId });
            this.configurationManager.DeleteManagedObjectConfiguration(this.managedObjectName, this.configuration);
        }

        public void RemoveHealthData()
        {
            string healthDataFolder = GetHealthDataFolder();
            // Does nothing when the folder is absent. Otherwise Directory.Delete with recursive
            // set to true removes all files and subfolders, and I/O or permission errors propagate
            // to the caller.
            if (System.IO.Directory.Exists(healthDataFolder))
            {
                logger.DebugFormat(CultureInfo.InvariantCulture, "Deleting health data for instance {0} id={1}", new object[] { this.configuration.Key.ItemValue, this.configuration.Key.ContainerId }
                               );
                System.IO.Directory.Delete(healthDataFolder, true);
            }
        }

        private Ellavan.Spa.Common.Core.Configurations.Interfaces.RepositoryConfiguration GetRepositoryConfiguration()
        {
            Ellavan.Spa.Common.Core.Configurations.Interfaces.RepositoryConfiguration result = CommonConfigurationHelper.GetRepositoryConfiguration(this.dataPathResolver);
            return result;
        }

        /// <summary>
        /// Builds the path in three steps: the repository root from the data path resolver, then
        /// the managed-object data path for this instance's FolderName and the product's
        /// sub-product name, then the health data folder within that. The path is recomputed on
        /// every call.
        /// </summary>
        private string GetHealthDataFolder()
        {
            string folderName = GetRepositoryConfiguration().Path;
            return CommonConfigurationHelper.GetHealthDataFolder(CommonConfigurationHelper.GetManagedObjectDataPath(folderName, this.configuration.FolderName, ProductInfo.Get().SubProductName));
        }
    }
}
