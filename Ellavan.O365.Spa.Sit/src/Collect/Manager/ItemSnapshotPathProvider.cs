/*
 * Builds the folders, status file name and dated snapshot paths for collected data, all rooted in
 * a product data folder. That folder comes from the repository path, the instance FolderName and
 * the sub-product name. Nothing is cached, so each property or method reads the repository
 * configuration again. Temp folders sit under the temp data folder of the same root, and the dated
 * paths add the work date as a universal-time string.
 */
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using System;
using System.IO;

namespace Ellavan.O365.Spa.Sit.Collect.Manager
{
    /// <summary>
    /// Provides paths where a snapshot item should be placed.
    /// </summary>
    class ItemSnapshotPathProvider : IItemSnapshotPathProvider
    {
        readonly InstanceConfiguration _instanceConfiguration;

        public ItemSnapshotPathProvider(InstanceConfiguration instanceConfiguration)
        {
            // The configuration is checked for null here once, because every path lookup later
            // reads its FolderName.
            _instanceConfiguration = Throw.IfNullElseReturn(instanceConfiguration, nameof(instanceConfiguration));
        }

        public string DataFolder => CommonConfigurationHelper.GetSitDataFolder(GetSitDataProductFolderPath());

        public string TempSnapshotFolder => Path.Combine(GetBaseTempFolder(), @"snapshot");

        public string TempRawSnapshotFolder => Path.Combine(GetBaseTempFolder(), @"snapshotraw");

        public string CollectStatusFilename => CommonConfigurationHelper.GetSitCollectionStatusFilename(GetSitDataProductFolderPath());

        public string GetSnapshotPath(DateTime work_Date)
        {
            return GetSnapShotPath(DataFolder, work_Date);
        }

        public string GetTempSnapshotPath(DateTime work_Date)
        {
            return GetSnapShotPath(TempSnapshotFolder, work_Date);
        }

        public string GetTempRawSnapshotPath(DateTime work_Date)
        {
            return GetSnapShotPath(TempRawSnapshotFolder, work_Date);
        }

        private string GetSitDataProductFolderPath()
        {
            // The repository configuration is read again on each call, so a changed repository
            // path shows up in the next path that is asked for.
            string folderPath = GetRepositoryConfiguration().Path;
            return CommonConfigurationHelper.GetManagedObjectDataPath(folderPath, _instanceConfiguration.FolderName, ProductInfo.Get().SubProductName);
        }

        private string GetBaseTempFolder()
        {
            return CommonConfigurationHelper.GetTempDataFolder(GetSitDataProductFolderPath());
        }

        private RepositoryConfiguration GetRepositoryConfiguration()
        {
            return CommonConfigurationHelper.GetRepositoryConfiguration(ProductConfigurationHelper.DataPathResolver);
        }

        private string GetSnapShotPath(string path, DateTime work_Date)
        {
            // This joins the parts with a literal backslash rather than Path.Combine, so the
            // separator is always a backslash. The date text comes from DateTimeHelper.
            return path + @"\" + DateTimeHelper.ConvertToUniversalTimeZoneString(work_Date);
        }
    }
}
