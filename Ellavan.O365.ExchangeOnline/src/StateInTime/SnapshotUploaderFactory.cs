/*
 * Builds the objects that move an Exchange Online permissions snapshot into the reporting SQL
 * database. CreateUploader wraps the snapshot in mailbox-permission and send-permission managers
 * and feeds them to a processor stamped with the timestamp and the scope's full item name. It
 * pairs that processor with a bulk-copy database manager whose storing session is already
 * initialized for the product. CreateDbManager is also called on its own by the upload helper; it
 * derives a connection string and an impersonator from the same reporting settings.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Impersonation;
using Ellavan.Common.Services.Security;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.O365.ExchangeOnline.StateInTime.Permissions;
using Ellavan.O365.MailboxPermissions.Snapshot;
using System;
using System.Data.SqlClient;

namespace Ellavan.O365.ExchangeOnline.StateInTime
{
    internal static class SnapshotUploaderFactory
    {
        internal static SnapshotToDB CreateUploader(
            IExchangeOnlineSnapshot snapshot,
            CommonContainerConfiguration configuration,
            ScopeCommonSettings scopeSettings,
            DateTime timestamp,
            bool allowOverwrite)
        {
            var mbdManager = new MailboxPermissionsManager(snapshot);
            var spManager = new SendPermissionsManager(snapshot);
            var snapshotDbProcessor = new SnapshotToDbProcessor(mbdManager, spManager, timestamp, SitDatabaseHelper.GetFullItemName(scopeSettings.Name), allowOverwrite);
            var dbManager = CreateDbManager(configuration);
            // The storing session is started here, before the manager is wrapped in the context,
            // so the returned SnapshotToDB receives a manager with its session already
            // initialized.
            dbManager.InitializeDatabaseStoringSession(configuration.CommonSettings.Meta.ProductId);
            var context = new PermissionSnapshotUploaderContext(dbManager);
            return new SnapshotToDB(snapshotDbProcessor, context, snapshot);
        }

        internal static SnapshotBulkCopyManager CreateDbManager(CommonContainerConfiguration settings)
        {
            var connectionString = GetConnectionString(
                settings.ReportingSettings.SqlServerInstance,
                settings.ReportingSettings.Database,
                settings.ReportingSettings.WindowsAuthentication,
                settings.ReportingSettings.UserName,
                settings.ReportingSettings.Password);
            // The impersonator gets the same user name, password and authentication flag that
            // GetConnectionString receives, so both describe one identity.
            var impersonator = ImpersonationFactory.CreateImpersonator(
                settings.ReportingSettings.UserName,
                settings.ReportingSettings.Password,
                settings.ReportingSettings.WindowsAuthentication);
           return new SnapshotBulkCopyManager(connectionString, settings.AuditSystemSettings.ContainerName, settings.Id, impersonator);
        }

        private static string GetConnectionString(string serverName, string database, bool integratedSecurity, string userName, System.Security.SecureString password)
        {
            var csBuilder = new SqlConnectionStringBuilder
            {
                DataSource = serverName,
                InitialCatalog = database,
                IntegratedSecurity = integratedSecurity,
                ApplicationName = ExchangeOnlineAuditSystemSettings.AuditedSystemName
            };

            // With integrated security off, the SQL user name and the password are written into
            // the connection string, the password turned from a SecureString into a plain string.
            // With it on, neither is put into the connection string.
            if (!integratedSecurity)
            {
                csBuilder.UserID = userName;
                csBuilder.Password = SecureStringServices.SecureStringToString(password);
            }
            return csBuilder.ConnectionString;
        }
    }
}
