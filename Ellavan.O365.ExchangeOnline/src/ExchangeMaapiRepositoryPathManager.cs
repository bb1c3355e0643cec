/*
 * Works out the repository paths that Exchange Online collection uses: a tenant-level short-term
 * path, the Exchange Online short-term path, the scope's base path and the scope's mailbox audit
 * log path. All of them are derived once in the constructor from a collector paths provider, and
 * the getters only return them.
 */
using System;
using System.Diagnostics;
using Ellavan.AuditCoreHelpers;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.ExchangeAuditServices.MailboxAudit;
using Ellavan.O365.ExchangeOnlineResources;

namespace Ellavan.O365.ExchangeOnline
{
    public class ExchangeMaapiRepositoryPathManager
    {
        private readonly RepositoryExchangeTenantPathManager _pathTenantManager;
        private readonly RepositoryPathManager _pathManager;
        private readonly MailboxAuditLogRepositoryPathManager m_MailboxAuditLogPathManager;
        private readonly string _shortPath;

        public ExchangeMaapiRepositoryPathManager(string tenant, Guid scopeGuid)
        {
            ICollectorPathsProvider provider;
            // If the data-source path provider cannot be built, the error is traced and the
            // default provider is used instead, so this failure does not stop construction.
            try
            {
                provider = CollectorPathsProviderBuilder.GetDataSourcePathProvider();
            }
            catch (Exception ex)
            {
                Trace.TraceError(p.da(-2100828028), ex);
                provider = CollectorPathsProviderBuilder.GetDataSourceDefaultPathProvider();
            }

            // The tenant path is built from the short-term path of a different GUID than the
            // Exchange Online one, combined with the tenant name.
            this._pathTenantManager = new RepositoryExchangeTenantPathManager(provider.GetShortTermPath(new Guid(p.da(-2100827830))), tenant);
            _shortPath = provider.GetShortTermPath(new Guid(CollectorResources.AuditedSystemGuidString));
            // The scope path manager and the mailbox audit log path manager are both built from
            // the Exchange Online short-term path and the same scope GUID.
            this._pathManager = new RepositoryPathManager(scopeGuid, _shortPath);
            this.m_MailboxAuditLogPathManager = new MailboxAuditLogRepositoryPathManager(scopeGuid, _shortPath);
        }

        public string GetMaapiExchangePath()
        {
            return this._pathTenantManager.GetExchangeTenantShortTermPath();
        }


        public string GetExchangeOnlinePath()
        {
            return _shortPath;
        }

        public string GetExchangeOnlineScopePath()
        {
            return this._pathManager.GetBaseManagedObjectPath();
        }

        /// <summary>
        /// Returns the mailbox audit log manager's base path for the scope, not the value returned
        /// by GetExchangeOnlineScopePath.
        /// </summary>
        public string GetNombaEventsPath()
        {
            return this.m_MailboxAuditLogPathManager.GetBaseManagedObjectPath();
        }
    }
}
