/*
 * Resolves the AIC settings directory: a common repository is built from the audit archive
 * settings and its SettingsDirectory is combined with a fixed subdirectory name.
 * AicLicenseVerifier passes the result to MessageThrottling.
 */
using Ellavan.ADA.Common.Repository;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.AicIntegration
{
    /// <summary>
    /// Common directory services provider
    /// </summary>
    internal class AicRepository
    {
        /// <summary>
        /// Gets agent directory path
        /// </summary>
        public static string GetAicSettingsPath(AuditArchiveSettings settings)
        {
            CommonRepository commonRepository = RepositoryFactory.CreateCommonRepository(settings);
            string settingsFilesDirPath = CommonDirectoryMethods.GetDirectoryName(commonRepository.SettingsDirectory, @consts.AicSettingsFileDirName);

            return settingsFilesDirPath;
        }
    }
}
