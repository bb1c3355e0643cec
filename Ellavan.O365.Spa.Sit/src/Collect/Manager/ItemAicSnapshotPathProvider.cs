/*
 * Builds the filesystem paths for the Aic snapshots of one host item. The container data folder is
 * derived from the repository data path, the configuration's FolderName and the product's
 * sub-product name. The final data folder places the Aic folder inside the Sit data folder. Temp
 * paths branch from the container's temp folder and then append the tool, collect and snapshot
 * folder names. Dated snapshot paths append the sense date's universal-time string to one of these
 * roots. Each property and method works out its path again on every access, with nothing cached.
 */
namespace Ellavan.O365.Spa.Sit.Collect.Manager
{
    using System;
    using System.IO;

    using Ellavan.O365.Spa.Core;
    using Ellavan.O365.Spa.Core.Configurations;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Core;
    using Ellavan.Spa.Common.Core.Configurations;
    using Ellavan.Spa.Common.Core.Configurations.Interfaces;

    internal partial class ItemAicSnapshotPathProvider : IItemSnapshotPathProvider
    {
        private readonly InstanceConfiguration _configuration;

        public ItemAicSnapshotPathProvider(InstanceConfiguration configuration)
        {
            _configuration = Throw.IfNullElseReturn(configuration, nameof(configuration));
        }

        /// <summary>
        /// The Aic data folder is nested inside the container's Sit data folder rather than placed
        /// beside it.
        /// </summary>
        public string DataFolder => CommonConfigurationHelper.GetAicDataFolder(CommonConfigurationHelper.GetSitDataFolder(GetContainerDataFolder()));

        public string TempSnapshotFolder => InternalContainerTempSnapshotFolder(SnapshotFolderName);

        public string TempRawSnapshotFolder => InternalContainerTempSnapshotFolder(RawSnapshotFolderName);

        /// <summary>
        /// The status file is named by the Sit helper from the container folder, not from the Aic
        /// data folder.
        /// </summary>
        public string CollectStatusFilename => CommonConfigurationHelper.GetSitCollectionStatusFilename(GetContainerDataFolder());

        public string GetSnapshotPath(DateTime senseDate) => GetSnapshotPathInternal(DataFolder, senseDate);

        public string GetTempSnapshotPath(DateTime senseDate)
            => GetSnapshotPathInternal(TempSnapshotFolder, senseDate);

        public string GetTempRawSnapshotPath(DateTime senseDate)
            => GetSnapshotPathInternal(TempRawSnapshotFolder, senseDate);

        private string GetContainerDataFolder()
        {
            // The repository configuration is resolved again through the product's data path
            // resolver on every call.
            var localNodeConfiguration = GetDataPathProvider().Path;
            var path = CommonConfigurationHelper.GetManagedObjectDataPath(
                localNodeConfiguration,
                ((HostItemConfiguration<HostItemKey>)_configuration).FolderName,
                ProductInfo.Get().SubProductName);
            return path;
        }

        private string GetTempContainerDataFolder()
        {
            return CommonConfigurationHelper.GetTempDataFolder(GetContainerDataFolder());
        }

        private RepositoryConfiguration GetDataPathProvider()
        {
            return CommonConfigurationHelper.GetRepositoryConfiguration(ProductConfigurationHelper.DataPathResolver);
        }

        private string GetSnapshotPathInternal(string root, DateTime senseDate)
        {
            // Joins the parts with a literal backslash rather than Path.Combine, so the separator
            // is always a backslash, whatever the platform.
            return root + @"\" + DateTimeHelper.ConvertToUniversalTimeZoneString(senseDate);
        }

        private string InternalContainerTempSnapshotFolder(string folderName)
        {
            // For a folder name F, the result is the temp container folder, then ToolName, then
            // CollectFolderName, then F, joined by backslashes.
            return GetTempContainerDataFolder() + @"\" + ToolName + @"\" + CollectFolderName + @"\" + folderName;
        }
    }
}
