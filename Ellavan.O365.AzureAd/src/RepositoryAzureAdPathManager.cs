// Added: missing from the tree; written from their callers in this part and in 106 and 111
// (Ellavan.O365.AzureAd.RepositoryAzureAdPathManager): the folders of the Azure AD collector
// under the short-term archive, laid out as 111 lays out Exchange Online's
// (RepositoryExchOnlinePathManager, RepositoryPathManager, RepositoryContainerPathManager).
using System;
using System.IO;

namespace Ellavan.O365.AzureAd
{
    /// <summary>
    /// &lt;archive&gt;\AzureAD and the folders and files shared by every scope item there.
    /// </summary>
    public class RepositoryAzureAdPathManager
    {
        public static readonly string BasePathAzureAd = "AzureAD";

        private readonly string _rootShortTermArchivePath;

        public RepositoryAzureAdPathManager(string repositoryPath)
        {
            _rootShortTermArchivePath = repositoryPath;
        }

        public string GetAuditSystemPath()
        {
            return Path.Combine(_rootShortTermArchivePath, BasePathAzureAd);
        }

        public string GetModulePath()
        {
            return GetAuditSystemPath();
        }

        public string GetManagementApiPath()
        {
            return Path.Combine(GetAuditSystemPath(), "ManagementApi");
        }

        /// <summary>
        /// The folder of the scope-item-to-folder map (ScopeNameRepositoryMapper).
        /// </summary>
        public string GetRepositoryMapConfigPath()
        {
            return Path.Combine(GetAuditSystemPath(), "PathMap");
        }

        public string GetStatusDirectoryPath()
        {
            return Path.Combine(GetAuditSystemPath(), "AgentStatuses");
        }

        public string GetConnectionCacheFile()
        {
            return Path.Combine(GetAuditSystemPath(), "GraphConnection.xml");
        }
    }

    /// <summary>
    /// The folders of one scope item: &lt;archive&gt;\AzureAD\&lt;mapped folder&gt;, the mapped folder
    /// coming from the tenant mapper (resolved once, on first use).
    /// </summary>
    public class RepositoryPathManager
    {
        private readonly Guid _managedObjectId;
        private readonly RepositoryAzureAdPathManager _rootPathManager;
        private readonly Ellavan.Auditing.Workflow.IScopeRepositoryMapper _mapper;
        private string _baseManagedObjectPath;

        public RepositoryPathManager(Guid managedObjectId, string shortTermArchivePath)
            : this(managedObjectId, shortTermArchivePath, null)
        {
        }

        /// <summary>
        /// Without a mapper the scope item is mapped by AzureAdTenantRepositoryMapper with the
        /// in-process naming handler.
        /// </summary>
        public RepositoryPathManager(Guid managedObjectId, string shortTermArchivePath, Ellavan.Auditing.Workflow.IScopeRepositoryMapper mapper)
        {
            _managedObjectId = managedObjectId;
            _rootPathManager = new RepositoryAzureAdPathManager(shortTermArchivePath);
            _mapper = mapper ?? new AzureAdTenantRepositoryMapper(shortTermArchivePath);
        }

        public string GetAuditSystemPath()
        {
            return _rootPathManager.GetAuditSystemPath();
        }

        /// <summary>The collector-wide folder (module-wide settings), shared by all scope items.</summary>
        public string GetModulePath()
        {
            return _rootPathManager.GetModulePath();
        }

        public string GetConnectionCacheFile()
        {
            return _rootPathManager.GetConnectionCacheFile();
        }

        public string GetBaseManagedObjectPath()
        {
            return _baseManagedObjectPath ??
                   (_baseManagedObjectPath = Path.Combine(GetAuditSystemPath(), _mapper.GetRepositoryMapPath(_managedObjectId)));
        }

        public string GetDataPath()
        {
            return Path.Combine(GetBaseManagedObjectPath(), "Data");
        }
    }

    /// <summary>
    /// The folder of one container (monitoring plan): &lt;archive&gt;\AzureAD\Containers\&lt;id, 32 hex digits&gt;.
    /// </summary>
    public class RepositoryContainerPathManager
    {
        private readonly Guid _containerId;
        private readonly RepositoryAzureAdPathManager _rootPathManager;

        public RepositoryContainerPathManager(Guid containerId, string shortTermArchivePath)
        {
            _containerId = containerId;
            _rootPathManager = new RepositoryAzureAdPathManager(shortTermArchivePath);
        }

        public string GetBaseContainerPath()
        {
            return Path.Combine(Path.Combine(_rootPathManager.GetAuditSystemPath(), "Containers"), _containerId.ToString("N"));
        }

        public string GetSummaryDataPath()
        {
            return Path.Combine(GetBaseContainerPath(), "Data", "SummaryData");
        }

        /// <summary>Where the summary mails are put together.</summary>
        public string GetEmailWorkingDirectory()
        {
            return Path.Combine(GetSummaryDataPath(), "EmailWorking");
        }
    }
}
