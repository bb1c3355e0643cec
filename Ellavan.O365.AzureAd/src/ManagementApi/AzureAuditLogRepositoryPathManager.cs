/*
 * Builds the repository paths for one tenant. The management API root comes from
 * RepositoryAzureAdPathManager, and the tenant folder is resolved once in the constructor by
 * AzureAdTenantRepositoryMapper. The audit log folder joins the tenant and service paths through
 * the Resources.AuditLog_Path format, and the status file sits inside it. Every getter is virtual,
 * so subclasses can change any part.
 */
using System;
using System.IO;
using Ellavan.Auditing.Workflow;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    internal abstract class AzureAuditLogRepositoryPathManager
    {
        private readonly RepositoryAzureAdPathManager _repositoryAzureAdPathManager;
        private readonly string _tenantPath;
        private string _periodPath;

        protected AzureAuditLogRepositoryPathManager(
            Guid tenantId,
            string repositoryPath,
            string servicePath,
            ScopeNamingHandler scopeNamingHandler)
        {
            _repositoryAzureAdPathManager = new RepositoryAzureAdPathManager(repositoryPath: repositoryPath);
            _periodPath = servicePath;
            var repositoryMapper = new AzureAdTenantRepositoryMapper(repositoryPath: repositoryPath, scopeNamingHandler:scopeNamingHandler);
            // Resolved once here, so a later change to the mapping does not reach this instance.
            _tenantPath = repositoryMapper.GetRepositoryMapPath(tenantId: tenantId);
        }

        public virtual string GetManagedObjectPath()
        {
            return Path.Combine(path1: _repositoryAzureAdPathManager.GetManagementApiPath(),
                path2: _tenantPath);
        }

        public virtual string GetAuditLogPath()
        {
            return Path.Combine(path1: _repositoryAzureAdPathManager.GetManagementApiPath(),
                path2: string.Format(format: Resources.AuditLog_Path, _tenantPath, _periodPath));
        }

        public virtual string GetStatusFilePath()
        {
            return Path.Combine(path1: GetAuditLogPath(), path2: Resources.Status_File);
        }
    }
}
