/*
 * Builds archive paths for one scope item: the audit system folder joined with ScopeMaps\<mapped
 * name>\Azure. The mapped name comes from AzureAdTenantRepositoryMapper when the object is
 * constructed, and the combined path is computed on first use and then cached.
 */
namespace Ellavan.O365.AzureAd.DiffQuery
{
    using System;
    using System.IO;

    public class DiffQueryRepositoryPathManager
    {
        private readonly RepositoryAzureAdPathManager pathManager;
        private readonly string mappedPath;
        private string path;
        private static readonly string ManagedObjPathDiffQueryFormat = @"ScopeMaps\{0}\Azure";
        public DiffQueryRepositoryPathManager(Guid scopeItemId, string shortTermArchivePath)
        {
            this.pathManager = new RepositoryAzureAdPathManager(shortTermArchivePath);
            var mapper = new AzureAdTenantRepositoryMapper(shortTermArchivePath);
            this.mappedPath = mapper.GetRepositoryMapPath(scopeItemId);
        }
        public string GetManagedObjectPath()
        {
            if (path == null)
                path = Path.Combine(this.pathManager.GetAuditSystemPath(), string.Format(ManagedObjPathDiffQueryFormat, this.mappedPath));
            
            return path;
        }

        public string GetStatusFilePath()
        {
            // The status file sits directly in the managed object folder, not in a policy
            // subfolder.
            return Path.Combine(GetManagedObjectPath(), "status.bin");
        }
    }
}
