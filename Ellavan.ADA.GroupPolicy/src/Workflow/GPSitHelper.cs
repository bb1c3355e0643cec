/*
 * Helpers for the Group Policy reporting database. One builds a bulk copy manager from reporting
 * settings, with a connection string and a SQL impersonator made from the same credentials. The
 * other removes the zero session's items whose names no longer match any configured scope.
 * Failures during removal are traced and rethrown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.GroupPolicy.DBReporting;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Impersonation;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    internal class GPSitHelper
    {
        public static BulkCopyManagerGPO CreateBulkCopyManager(ReportingSettings settings, string containerName, Guid containerId)
        {
            string conString = DatabaseManager.CreateConnectionString(settings.SqlServerInstance, settings.Database, settings.WindowsAuthentication, settings.UserName, settings.Password);
            // The impersonator uses the same user name, password and authentication flag as the
            // connection string.
            IImpersonator impersonator = ImpersonationFactory.CreateSqlImpersonator(settings.UserName, settings.Password, settings.WindowsAuthentication);
            return new BulkCopyManagerGPO(conString, containerName, containerId, impersonator);
        }

        // Delete situation for those scope inventories that were renamed or deleted
        public static void RemoveUnusedSessionItems(CommonContainerConfiguration configuration)
        {
            try
            {
                Trace.TraceInformation("Started removing unused collecting session items for GroupPolicy workflow.");

                BulkCopyManagerGPO bulkCopyManager = CreateBulkCopyManager(configuration.ReportingSettings, configuration.AuditSystemSettings.ContainerName, configuration.Id);
                // The zero session is looked up by container name and product id.
                var sessionId = bulkCopyManager.GetZeroSessionId(configuration.AuditSystemSettings.ContainerName, configuration.CommonSettings.Meta.ProductId);

                if (sessionId < 0)
                {
                    Trace.TraceInformation("No zero sessionId found. Cancelling removing session items for container " + configuration.AuditSystemSettings.ContainerName);
                }

                Trace.TraceInformation(String.Format("SessionId: {0}", sessionId));

                // Names are compared ignoring case, so an item named sales matches a scope named
                // Sales and is kept.
                foreach (string gpoInScope in bulkCopyManager.GetSessionItems(sessionId))
                {
                    // If a session item target is not in the scope name list - remove it
                    if (!configuration.ScopeCommonSettings.Any(gpoSs => String.Compare(gpoSs.Name, gpoInScope, StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        Trace.TraceInformation("Target scope:" + gpoInScope);
                        bulkCopyManager.DeleteGPOSessionItem(sessionId, gpoInScope);
                    }
                }

                Trace.TraceInformation("Successfully finished removing unused session items.");
            }
            catch (Exception e)
            {
                Trace.TraceError(String.Format("Unable to remove unused collecting session items for GroupPolicy workflow. Exception: {0}", e));
                // A bare throw keeps the original stack trace after the error is traced.
                throw;
            }
        }
    }
}
