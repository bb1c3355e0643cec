/*
 * Collects admin audit log events for one managed object into its repository folder, then deletes
 * event files older than the retention period. The constructor works out the repository path once,
 * and both collection and cleanup use it. A collection run first resolves the tenant name for the
 * scope account, then reads the last bookmark. It passes that bookmark's time and identity to the
 * event collector, along with the connection and the per-file event count. Retention runs only if
 * collection returns normally, while the finally block always removes leftover .tmp files.
 */
using Ellavan.ADA.ExchangeServer.AdminAuditLog;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services;
using Ellavan.Common.Powershell;
using Ellavan.O365.ExchangeAuditServices.Validation;
using System;

namespace Ellavan.O365.ExchangeAuditServices.AdminAuditLog
{
    public class AdminAuditLogCollector
    {
        private readonly Guid managedObjectId;
        private readonly AccountInfo scopeAccount;
        private readonly string repositoryPath;
        private readonly TimeSpan retentionPeriod;
        private readonly AdminAuditLogCollectorSettings collectorSettings;
        private readonly string shortTermArchivePath;
        private readonly IEventBookmarkProvider bookmarkProvider;
        private readonly IPowershellConnection connection;

        internal AdminAuditLogCollector(Guid moId, string shortTermArchivePath, AccountInfo scopeAccount, TimeSpan retentionPeriod, AdminAuditLogCollectorSettings collectorSettings, IPowershellConnection connection, IEventBookmarkProvider bookmarkProvider)
        {
            this.managedObjectId = moId;
            this.scopeAccount = scopeAccount;
            this.retentionPeriod = retentionPeriod;
            this.collectorSettings = collectorSettings;
            this.shortTermArchivePath = shortTermArchivePath;
            this.connection = connection;
            this.bookmarkProvider = bookmarkProvider;

            AdminAuditLogRepositoryPathManager managerInstance = new AdminAuditLogRepositoryPathManager(moId, shortTermArchivePath);
            // Both the event collector and DeleteTemporaryFiles rely on this folder, so it is
            // computed once here from the managed object id and the short-term archive path.
            this.repositoryPath = managerInstance.GetRepositoryPath();
        }

        public void CollectEvents()
        {
            CollectCore();
        }

        private void CollectCore()
        {
            // There is no catch: any exception from tenant resolution, bookmark lookup or
            // collection propagates to the caller after the finally block has removed temporary
            // files.
            try
            {
                ExchangeAccountValidator exchangeAccountValidator = new ExchangeAccountValidator(connection, scopeAccount);

                AccountTenantResolver accountTenantResolver = new AccountTenantResolver(shortTermArchivePath);
                // The validator's GetTenantName is passed as the lookup delegate, so the validator
                // only supplies the tenant name through this call.
                accountTenantResolver.ResolveTenantName(scopeAccount, exchangeAccountValidator.GetTenantName, false);
                // The bookmark's EventDateTime and Identity give the point from which collection
                // resumes.
                EventBookmark lastBookmark = bookmarkProvider.ProvideBookmark();

                // This class has the same simple name as the imported event collector, so the full
                // namespace is needed to pick the right type.
                Ellavan.ADA.ExchangeServer.AdminAuditLog.AdminAuditLogCollector collector = new Ellavan.ADA.ExchangeServer.AdminAuditLog.AdminAuditLogCollector(repositoryPath, lastBookmark.EventDateTime, lastBookmark.Identity, connection, collectorSettings.EventCountPerAdevtFile);
                collector.CollectEvents();
                string path = repositoryPath;
                TimeSpan retention = retentionPeriod;
                // Skipped when collection throws, because the exception leaves the try block
                // before this line runs.
                AdminAuditLogRepositoryRetention.PerformRepositoryRetention(path, retention);
                return;
            }
            finally
            {
                // Runs on success and on failure, so .tmp files are cleared from the repository
                // folder either way.
                DeleteTemporaryFiles();
            }
        }

        private void DeleteTemporaryFiles()
        {
            Common.Services.IO.FileHelper.DeleteFilesSafe(repositoryPath, "*.tmp");
        }
    }
}
