// Lost from the tree; written from its caller (101's ProviderFactory.CreateMsGraphProvider): the
// audit log folder of a scope item's Azure AD activity feed, beside the Teams one
// (RepositoryTeamsPathManager).
using System;
using Ellavan.O365.AzureAd.ManagementApi;

namespace Ellavan.O365.AzureAd
{
    public class RepositoryMsGraphPathManager
    {
        private readonly AzureAdAuditLogRepositoryPathManager _pathManager;

        public RepositoryMsGraphPathManager(string shortTermArchivePath, Guid managedObjectId)
        {
            _pathManager = new AzureAdAuditLogRepositoryPathManager(managedObjectId, shortTermArchivePath);
        }

        public string GetAuditLogPath()
        {
            return _pathManager.GetAuditLogPath();
        }
    }
}
