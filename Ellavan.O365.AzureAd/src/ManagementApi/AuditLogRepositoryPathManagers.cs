// Added: missing from the tree; written from their callers (the bookmark providers, AdEventsLoader,
// RepositoryTeamsPathManager and the workflow managers): the audit log folders of one scope item
// under the management API folder, one per activity feed, on AzureAuditLogRepositoryPathManager.
using System;
using System.IO;
using Ellavan.Auditing.Workflow;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    /// <summary>
    /// The Azure AD activity feed (Audit.AzureActiveDirectory) of a scope item.
    /// </summary>
    internal class AzureAdAuditLogRepositoryPathManager : AzureAuditLogRepositoryPathManager
    {
        public AzureAdAuditLogRepositoryPathManager(Guid managedObjectId, string shortTermArchivePath, ScopeNamingHandler namingHandler = null)
            : base(managedObjectId, shortTermArchivePath, "AzureActiveDirectory", namingHandler ?? new AzureAdScopeNamingHandler(shortTermArchivePath))
        {
        }
    }

    /// <summary>
    /// The Exchange activity feed (Audit.Exchange) of a scope item.
    /// </summary>
    internal class ExchangeAuditLogRepositoryPathManager : AzureAuditLogRepositoryPathManager
    {
        public ExchangeAuditLogRepositoryPathManager(Guid managedObjectId, string shortTermArchivePath, ScopeNamingHandler namingHandler = null)
            : base(managedObjectId, shortTermArchivePath, "Exchange", namingHandler ?? new AzureAdScopeNamingHandler(shortTermArchivePath))
        {
        }
    }

    /// <summary>
    /// The Microsoft Teams activity feed (Audit.General) of a scope item.
    /// </summary>
    internal class MsTeamsAuditLogRepositoryPathManager : AzureAuditLogRepositoryPathManager
    {
        public MsTeamsAuditLogRepositoryPathManager(Guid managedObjectId, string shortTermArchivePath, ScopeNamingHandler namingHandler = null)
            : base(managedObjectId, shortTermArchivePath, "Teams", namingHandler ?? new AzureAdScopeNamingHandler(shortTermArchivePath))
        {
        }
    }

    /// <summary>
    /// The tenant-wide Exchange events folder, shared by every scope item of one tenant:
    /// &lt;archive&gt;\AzureAD\ManagementApi\Exchange\&lt;tenant name&gt;.
    /// </summary>
    internal class RepositoryExchangeTenantPathManager
    {
        private readonly RepositoryAzureAdPathManager _repositoryAzureAdPathManager;
        private readonly string _tenant;

        public RepositoryExchangeTenantPathManager(string shortTermArchivePath, string tenant)
        {
            _repositoryAzureAdPathManager = new RepositoryAzureAdPathManager(shortTermArchivePath);
            _tenant = tenant;
        }

        public string GetExchangeTenantShortTermPath()
        {
            return Path.Combine(Path.Combine(_repositoryAzureAdPathManager.GetManagementApiPath(), "Exchange"), _tenant);
        }
    }
}
