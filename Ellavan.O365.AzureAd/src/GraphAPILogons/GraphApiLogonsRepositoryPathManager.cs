/*
 * Builds the tenant's logon repository directory from the audit-system path under the short-term
 * archive, followed by AuditSystem\Logons\ and the tenant folder mapped from the scope item Id.
 * The status file sits inside that directory.
 */
using System;
using System.IO;

namespace Ellavan.O365.AzureAd.GraphApiLogons
{
    /// <summary>
    /// AAD360 logons collect repository path
    /// </summary>
    public class GraphApiLogonsRepositoryPathManager
    {
        private readonly RepositoryAzureAdPathManager _pathManager;
        private readonly string                       _tenantFolder;

        public GraphApiLogonsRepositoryPathManager(Guid scopeItemId, string shortTermArchivePath)
        {
            _pathManager = new RepositoryAzureAdPathManager(shortTermArchivePath);

            var mapper = new AzureAdTenantRepositoryMapper(shortTermArchivePath);

            // The tenant folder is resolved once, at construction.
            _tenantFolder = mapper.GetRepositoryMapPath(scopeItemId);
        }

        /// <summary>
        /// The {0} placeholder is replaced by the mapped tenant folder.
        /// </summary>
        private static readonly string UnisonAuditSystemDcaLogonsRepositoryPath = @"AuditSystem\Logons\{0}";

        private string _managedObjectPath;

        public string GetManagedObjectPath()
        {
            // The path is computed on the first call and reused afterwards.
            if (_managedObjectPath == null)
            {
                _managedObjectPath = 
                Path.Combine(
                    _pathManager.GetAuditSystemPath(), string.Format(UnisonAuditSystemDcaLogonsRepositoryPath, _tenantFolder));
            }

            return _managedObjectPath;
        }

        /// <returns>path to status file</returns>
        public string GetStatusFilePath() => Path.Combine(GetManagedObjectPath(), "status.dat");
    }
}
