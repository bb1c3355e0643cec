/*
 * Resolves the repository paths for one managed object under the short-term archive.
 * Collector-wide paths come from RepositoryExchOnlinePathManager. Per-object paths use a relative
 * folder that a ScopeRepositoryMapper returns for the object id, placed under either the Exchange
 * folder or the Permissions folder. A static helper locates the Azure AD short-term repository
 * without needing an instance.
 */
using System;
using System.IO;
using Ellavan.AuditCoreHelpers;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd;
using Ellavan.O365.ExchangeAuditServices;
using Ellavan.O365.ExchangeAuditServices.DomainMetadata;
using Ellavan.O365.ExchangeOnlineResources;

namespace Ellavan.O365.ExchangeOnline
{
    public class RepositoryPathManager
    {
        private readonly Guid _managedObjectId;
        private readonly RepositoryExchOnlinePathManager _rootPathManager;
        private readonly ScopeRepositoryMapper _scopeMapper;

        public RepositoryPathManager(Guid managedObjectId, string shortTermArchivePath)
        {
            // This must be assigned before the mapper is built, because building the mapper calls
            // GetCollectorPath, which reads this field.
            _rootPathManager = new RepositoryExchOnlinePathManager(shortTermArchivePath);
            _managedObjectId = managedObjectId;
            _scopeMapper = new ScopeRepositoryMapper(
                new DefaultRepositoryMapper(Path.Combine(GetCollectorPath(), CollectorResources.PathMapDirectory), null),
                new ExchangeOnlineLegacyRepositoryValidator(shortTermArchivePath),
                new Office365ScopeNamingHandler());
        }

        public string GetCollectorPath()
        {
            return _rootPathManager.GetCollectorPath();
        }

        public string GetStatusDirectoryPath()
        {
            return _rootPathManager.GetStatusDirectoryPath();
        }

        public string GetExchangePath()
        {
            return _rootPathManager.GetExchangePath();
        }

        #region Fields

        private string _baseManagedObjectPath;
        private string _mailboxPermissionsItemPath;

        #endregion


        public string GetBaseManagedObjectPath()
        {
            // The result is cached after the first call, so the mapper is asked only once per
            // instance; GetDataPath recombines its result from this path on every call.
            return _baseManagedObjectPath ??
                   (_baseManagedObjectPath = Path.Combine(GetExchangePath(), _scopeMapper.GetRepositoryMapPath(_managedObjectId)));
        }

        public string GetDataPath()
        {
            return Path.Combine(GetBaseManagedObjectPath(), CollectorResources.DataRepository);
        }

        public string GetGraphConnectionCacheFile()
        {
            return _rootPathManager.GetGraphConnectionCacheFile();
        }

        public string GetMailboxPermissionsPath()
        {
            return _rootPathManager.GetPermissionsPath();
        }

        public string GetMailboxPermissionsItemPath()
        {
            // Uses the same mapped folder as GetBaseManagedObjectPath, but under the Permissions
            // folder instead of the Exchange folder, and caches it the same way.
            return _mailboxPermissionsItemPath ?? (_mailboxPermissionsItemPath = Path.Combine(GetMailboxPermissionsPath(), _scopeMapper.GetRepositoryMapPath(_managedObjectId)));
        }


        public static string GetAzureAdRepositoryPath()
        {
            // Any exception while building the configured path provider is traced and the default
            // provider is used instead; the short-term path is then read for the Azure AD audited
            // system id.
            ICollectorPathsProvider pathProvider;
            try
            {
                pathProvider = CollectorPathsProviderBuilder.GetDataSourcePathProvider();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError("Failed to build datasource path provider. Fallback to default. {0}", e);
                pathProvider = CollectorPathsProviderBuilder.GetDataSourceDefaultPathProvider();
            }
            return pathProvider.GetShortTermPath(Ellavan.O365.AzureAd.ConfigurationServerHelpers.AzureAdConfigurationProvider.AzureAdAuditedSystemGuid);
        }

        public static RepositoryAzureAdPathManager GetAzureAdRepositoryPathManager()
        {
            // Creates a new path manager on every call from the path that GetAzureAdRepositoryPath
            // finds.
            return new RepositoryAzureAdPathManager(GetAzureAdRepositoryPath());
        }
    }
}
