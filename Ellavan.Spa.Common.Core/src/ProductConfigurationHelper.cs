/*
 * Builds the file-system paths and registry keys where the product keeps its configuration, local
 * storage, cache files and install data. The paths form a tree. Configuration files sit under the
 * base data path plus SubProductName plus the configuration folder. Local storage sits under the
 * short-term data path plus SubProductName, and the IXDEVO, SIT, AIC and SQLite temp folders nest
 * below it. Methods build longer paths from shorter ones, so changing one base method moves every
 * path built on it. The data-path resolver is shared static state that callers can replace.
 */
using System;
using System.IO;
using Ellavan.Spa.Common.Core.Properties;
using Ellavan.Common.DataPathResolver;

namespace Ellavan.Spa.Common.Core
{
    public static class ProductConfigurationHelper
    {
        /// <summary>
        /// Backing field for DataPathResolver. It stays null until first read or until a value is
        /// assigned.
        /// </summary>
        private static IDataPathResolver dataPathResolver;
        public static IDataPathResolver DataPathResolver
        {
            // Created lazily on first read. Assigning null through the setter makes the next read
            // create a fresh registry-based resolver.
            get
            {
                if (dataPathResolver == null)
                    dataPathResolver = RegistryDataPathResolver.CreateInstance();
                return dataPathResolver;
            }
            set
            {
                dataPathResolver = value;
            }
        }

        /// <summary>
        /// Get product installation path
        /// </summary>
        /// <param name="productRegistryKey">Registry path where product installation path is stored </param>
        /// <returns>Product installation path</returns>
        public static string GetProductInstallationPath(string productRegistryKey)
        {
            // Reads the install-path value stored under the given key, so the result depends on
            // what the registry holds for that product.
            return RegistryHelper.Read32Node<string>(productRegistryKey, NonTranslatableResources.ProductInstallPathRegKey);
        }

        public static string GetProductRootRegistryKey()
        {
            return NonTranslatableResources.ProductRegistryRootKey;
        }

        /// <summary> 
        /// Constructs the configuration folder path based on parameters from IProductInfo object
        /// </summary>
        /// <exception cref="ArgumentNullException">Occurs if <paramref name="productInfo"/> is <see langword="null" /></exception>
        public static string GetManagedObjectsConfigurationPath(IProductInfo productInfo)
        {
            // Checked here so that the path-building methods that call this one get
            // ArgumentNullException instead of a failure deeper in Path.Combine.
            if (productInfo == null)
            {
                throw new ArgumentNullException(nameof(productInfo));
            }

            // The host, SIT, AIC, risk-assessment, database-maintainer and bulk-manager files
            // below are all single files in this one folder. Moving it moves all of them.
            return Path.Combine(
                DataPathResolver.GetBaseDataPath(),
                productInfo.SubProductName,
                NonTranslatableResources.ConfigurationFolderName);
        }

        public static string GetLocalStoragePath(IProductInfo productInfo)
        {
            if (productInfo == null)
            {
                throw new ArgumentNullException(nameof(productInfo));
            }

            // Short-term data path, unlike the configuration path, which uses the base data path.
            // Local caches and configuration files therefore live under different roots.
            return Path.Combine(DataPathResolver.ResolveDataPath(WellKnownDataPath.ShortTerm), productInfo.SubProductName);
        }

        public static string GetHostConfigurationFileName(IProductInfo productInfo)
        {
            return Path.Combine(
                GetManagedObjectsConfigurationPath(productInfo),
                NonTranslatableResources.HostConfigurationFileName);
        }


        /// <summary>
        /// Path.Combine drops everything before a rooted segment, so a managedObject such as "C:\x"
        /// would replace the storage path entirely. A null managedObject throws
        /// ArgumentNullException.
        /// </summary>
        public static string GetContainerIxdevoStoragePath(IProductInfo productInfo, string managedObject)
        {
            return Path.Combine(
                GetIxdevoStoragePath(productInfo),
                managedObject);
        }

        /// <summary>
        /// Same as GetContainerIxdevoStoragePath, but one level deeper, inside the SIT storage
        /// folder.
        /// </summary>
        public static string GetSitContainerIxdevoStoragePath(IProductInfo productInfo, string managedObject)
        {
            return Path.Combine(
                GetSitIxdevoStoragePath(productInfo),
                managedObject);
        }

        public static string GetIxdevoStoragePath(IProductInfo productInfo)
        {
            // This gives "<local>\IXDEVO". The SIT and SQLite temp folders nest below it:
            // "<local>\IXDEVO\SSR" and "<local>\IXDEVO\SQLiteTemp".
            return Path.Combine(
                GetLocalStoragePath(productInfo),
                NonTranslatableResources.IxdevoStorageFolderName);
        }

        public static string GetSitIxdevoStoragePath(IProductInfo productInfo)
        {
            return Path.Combine(
                GetIxdevoStoragePath(productInfo),
                NonTranslatableResources.IxdevoSitStorageFolderName);
        }

        /// <summary>
        /// Chains three steps: registry key from productInfo, install path read from that key, then
        /// the versions file appended to it.
        /// </summary>
        public static string GetIxdevoVersionsFilePath(IProductInfo productInfo)
        {
            // The file name resource starts with ".\", and Path.Combine keeps that segment. The
            // result is "<install>\.\SupportedIXDEVOVersions.json".
            return Path.Combine(GetProductInstallationPath(GetProductRegistryKey(productInfo)),
                NonTranslatableResources.SupportedIxdevoVersionsFileName);
        }

        /// <summary>
        /// There is no null check on productInfo here, so a null value fails on the FolderName
        /// access rather than with ArgumentNullException.
        /// </summary>
        public static string GetProductRegistryKey(IProductInfo productInfo)
        {
            // Path.Combine is applied to a registry key rather than a file path. The root already
            // ends in a backslash, so "SOFTWARE\Ellavan\" plus "F" gives "SOFTWARE\Ellavan\F".
            return Path.Combine(GetProductRootRegistryKey(), productInfo.FolderName);
        }

        /// <summary>
        /// GetSQLiteTempPath and GetSitSQLLiteTempPath append the same folder name, one under the
        /// IXDEVO root and one under its SIT subfolder, so they never resolve to the same
        /// directory.
        /// </summary>
        public static string GetSQLiteTempPath(IProductInfo productInfo)
        {
            return Path.Combine(
                GetIxdevoStoragePath(productInfo),
                NonTranslatableResources.SQLiteTempFolderName);
        }

        public static string GetSitSQLLiteTempPath(IProductInfo productInfo)
        {
            return Path.Combine(
                GetSitIxdevoStoragePath(productInfo),
                NonTranslatableResources.SQLiteTempFolderName);
        }

        public static string GetHostSitCollectionDataFileName(IProductInfo productInfo)
        {
            return Path.Combine(
                GetManagedObjectsConfigurationPath(productInfo),
                NonTranslatableResources.HostSitDataFileName);
        }

        public static string GetHostAicCollectionDataFileName(IProductInfo productInfo)
        {
            return Path.Combine(
                GetManagedObjectsConfigurationPath(productInfo),
                NonTranslatableResources.HostAicDataFileName);
        }

        public static string GetHostSitStatusFileName(IProductInfo productInfo)
        {
            return Path.Combine(
                GetManagedObjectsConfigurationPath(productInfo),
                NonTranslatableResources.HostSitStatusFileName);
        }

        public static string GetHostAicStatusFileName(IProductInfo productInfo)
        {
            return Path.Combine(
                GetManagedObjectsConfigurationPath(productInfo),
                NonTranslatableResources.HostAicStatusFileName);
        }

        public static string GetRiskAssessmentMetricsStorageFileName(IProductInfo productInfo)
        {
            return Path.Combine(
                GetManagedObjectsConfigurationPath(productInfo),
                NonTranslatableResources.RaMetricsStorageFileName);
        }

        public static string GetAicTrusteeSidCacheStorageFileName(IProductInfo productInfo, string containerId)
        {
            // The cache is split per container: cache folder, then a subfolder named by
            // containerId, then the file. Two containers therefore never share a trustee cache
            // file.
            return Path.Combine(Path.Combine(GetAicCacheFolderName(productInfo), containerId),
                NonTranslatableResources.AicTrusteeSidCacheFileName);
        }

        public static string GetAicCacheFolderName(IProductInfo productInfo)
        {
            return Path.Combine(GetAicLocalFolderPath(productInfo),
                NonTranslatableResources.AicCacheFolderName);
        }

        public static string GetAicHostNameCacheStorageFileName(IProductInfo productInfo)
        {
            // A Path.Combine call with a single argument returns that argument unchanged, so the
            // host-name file sits directly in the AIC cache folder, not in a per-container
            // subfolder.
            return Path.Combine(Path.Combine(GetAicCacheFolderName(productInfo)),
                NonTranslatableResources.AicHostNameCacheStorageFileName);
        }

        public static string GetDatabaseMaintainerStorageFileName(IProductInfo productInfo)
        {
            return Path.Combine(
                GetManagedObjectsConfigurationPath(productInfo),
                NonTranslatableResources.DatabaseMaintainerStorageFileName);
        }

        public static string GetHostSitBulkManagerStorageFileName(IProductInfo productInfo)
        {
            return Path.Combine(
                GetManagedObjectsConfigurationPath(productInfo),
                NonTranslatableResources.HostSitBulkManagerStorageFileName);
        }

        public static string GetSitLocalFolderPath(IProductInfo productInfo)
        {
            // The folder resource holds several levels, giving "<local>\Data\Local\IXDEVO\SSR". This
            // sits below the AIC folder "<local>\Data\Local\IXDEVO".
            return Path.Combine(
                GetLocalStoragePath(productInfo),
                NonTranslatableResources.HostSitLocalStorageFolderName);
        }

        public static string GetAicLocalFolderPath(IProductInfo productInfo)
        {
            return Path.Combine(
                GetLocalStoragePath(productInfo),
                NonTranslatableResources.HostAicLocalStorageFolderName);
        }

        public static string GetSitRemoteFolderPath(IProductInfo productInfo, string baseRemoteStoragePath)
        {
            // The resource is a format string whose placeholder takes AuditSystemNameShortering.
            // No culture is passed, so the current culture applies. The remote base path is
            // supplied by the caller rather than resolved here.
            var contentFolderName = string.Format(NonTranslatableResources.HostSitRemoteStorageFolderName,
                productInfo.AuditSystemNameShortering);
            return Path.Combine(baseRemoteStoragePath, contentFolderName);
        }
    }
}
