using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Ellavan.ADA.Common.Resources;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services;

namespace Ellavan.ADA.Common.Repository
{
    /// <summary>
    /// Utilities for working with Snapshot repository.
    /// </summary>
    public class RepositoryHelper
    {
        /// <summary>
        /// Construct "ShortTerm/Data" path, relative to 
        /// the AuditArchiveSettings.ShortTermArchivePath value
        /// </summary>
        public static string ConstructStaPath(AuditArchiveSettings auditArchive)
        {
            // Goes through the string overload, so environment variables in ShortTermArchivePath
            // are expanded before the data folder name is appended.
            return ConstructStaPath(auditArchive.ShortTermArchivePath);
        }

        /// <summary>
        /// Construct "ShortTerm/Data" path, relative to shortTermArchivePath path
        /// </summary>
        public static string ConstructStaPath(string shortTermArchivePath)
        {
            // The short-term data folder sits directly under the expanded short-term archive path,
            // with no domain or scope segment in between.
            return Path.Combine(ConstructLegacyPath(shortTermArchivePath), UntranslatableRes.STDataFolder);
        }

        /// <summary>
        /// Construct "LongTerm/ActiveDirectoryChanges" path, relative
        /// to AuditArchiveSettings.Path vaule
        /// </summary>
        /// <param name="auditArchive">AuditArchiveSettings object</param>
        /// <returns>Path to repository's remote storage location</returns>
        public static string ConstructLtaPath(AuditArchiveSettings auditArchive)
        {
            return ConstructLtaPath(auditArchive.Path);
        }

        /// <summary>
        /// Construct "LongTerm/ActiveDirectoryChanges" path, relative
        /// to LongTermStorageSettings.Path vaule
        /// </summary>
        /// <param name="auditArchive">LongTermStorageSettings object</param>
        /// <returns>Path to repository's remote storage location</returns>
        public static string ConstructLtaPath(LongTermStorageSettings auditArchive)
        {
            return ConstructLtaPath(auditArchive.Path);
        }
        
        /// <summary>
        /// Construct "LongTerm/ActiveDirectoryChanges" path, relative
        /// to auditArchivePath vaule.
        /// Evaluates ENV_VARIABLE in path.
        /// </summary>
        /// <param name="auditArchivePath">Path to the long-term archive</param>
        /// <returns>Path to repository's remote storage location</returns>
        public static string ConstructLtaPath(string auditArchivePath)
        {
            // Variables are expanded before combining; if the configured path is rooted, the
            // combined result still starts from it.
            return Path.Combine(Environment.ExpandEnvironmentVariables(auditArchivePath), UntranslatableRes.ADChangesFolder);
        }

        /// <summary>
        /// Evaluates ENV_VARIABLE in path.
        /// </summary>
        public static string ConstructLegacyPath(string shortTermArchivePath)
        {
            // Only expands environment variables and adds no folder name; the result is used as
            // the base for both the short-term data folder and per-domain folders.
            return Environment.ExpandEnvironmentVariables(shortTermArchivePath);
        }

        /// <summary>
        /// Builds the per-domain folder directly under the expanded short-term archive path, not
        /// under the short-term data folder.
        /// </summary>
        public static string ConstructLegacyPath(AuditArchiveSettings auditArchive, string domain)
        {
            string path = ConstructLegacyPath(auditArchive.ShortTermArchivePath);
            return CreateRepositoryPath(path, domain);
        }

        /// <summary>
        /// Construcnt repository path.
        /// </summary>
        public static string CreateRepositoryPath(string staPath, string domainName)
        {
            return Path.Combine(staPath, domainName);
        }

        /// <summary>
        /// Create path to settings folder.
        /// </summary>
        public static string ConstructSettingsPath(AuditArchiveSettings settings, ScopeCommonSettings scopeSettings)
        {
            // The settings folder is resolved under the short-term data folder, so its scope
            // folders sit beside the stored data.
            string repositoryPath = RepositoryHelper.ConstructStaPath(settings);
            return RepositoryHelper.ConstructSettingsPath(repositoryPath, scopeSettings.Name, scopeSettings.Id);
        }

        /// <summary>
        /// Create path to settings folder.
        /// </summary>
        /// <remarks>
        /// DomainName and scopeId required to localate proper path to settings file uniqely.
        /// Use DefaultRepositoryMapper to find proper scope folder and append to common path.
        /// </remarks>
        public static string ConstructSettingsPath(string path, string domainName, Guid scopeId)
        {
            // The mapper keeps its identifier map under the settings folder, but the returned
            // scope folder is combined with the data path itself.
            var mapper = new DefaultRepositoryMapper(Path.Combine(path, UntranslatableRes.STSettingsFolder));
            var mapInfo = new RepositoryScopeMapInfo()
            {
                ScopeId = scopeId,
                ScopeName = domainName
            };
            // May create a new identifier on first use, so even building a path can write to the
            // settings folder.
            var scopeFolder = mapper.GetOrCreateRepositoryIdentifier(mapInfo);
            return Path.Combine(path, scopeFolder);
        }

        public static string ConstructStatusDirectoryPath(Guid containerId, Guid auditSystenGuid)
        {
            var configProvider = new CommonContainerConfigurationProvider(containerId, auditSystenGuid);
            var settings = configProvider.GetConfiguration();
            // Environment variables in the stored path are expanded, like the
            // other builders in this class.
            string sta = ConstructLegacyPath(settings.CommonSettings.AuditArchive.ShortTermArchivePath);
            string statusDirectoryPath = Path.Combine(sta, UntranslatableRes.STStatusFolder);
            return statusDirectoryPath;
        }
    }
}
