/*
 * Gives static helpers for the Active Directory state-in-time data held in the reporting database.
 * Each database operation gets its own BulkCopyManager, with a connection string and impersonator
 * built from the container's reporting settings. The zero session serves as the reference: one
 * helper removes session items under it whose name matches no configured scope, and another
 * decides whether it must be uploaded again and lists scopes that have no item in it. Other
 * helpers synchronize the state-in-time configuration, build a named global single-instance
 * handle, and check the database version.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Impersonation;
using Ellavan.Common.Services.Security;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.StateInTimeUpload;
using System;
using System.Diagnostics;
using System.Linq;

namespace Ellavan.ADA.ActiveDirectory.DBReporting
{
    public class ADSitHelper
    {
        internal static void SynchronizeSitConfiguration(CommonContainerConfiguration configuration)
        {
            // The delegate returns null when reporting or state-in-time is disabled. Otherwise the
            // thread priority is read each time the inner lambda runs, so it is the priority of
            // the thread that creates the manager, not of the thread calling this method.
            SitConfigurationSync.Synchronize(configuration, new ActiveDirectoryLongTermArchiveSnapshotReader(), new Guid("{43C68222-74D0-4FE3-84CC-D1B68D40C558}"), delegate (CommonContainerConfiguration config)
            {
                if (!config.ReportingSettings.Enabled || !config.AuditSystemSettings.StateInTimeSettings.Enabled)
                {
                    return null;
                }
                return new AuditDatabaseSnapshotService((CommonContainerConfiguration c) => new ActiveDirectoryBulkCopyManager(c, System.Threading.Thread.CurrentThread.Priority));
            });
        }

        public static BulkCopyManager CreateBulkCopyManager(CommonContainerConfiguration configuration)
        {
            // No connection is cached; each call builds a new manager from the current reporting
            // settings, including the impersonation credentials.
            string connectionString = DatabaseManager.CreateConnectionString(configuration.ReportingSettings.SqlServerInstance, configuration.ReportingSettings.Database, configuration.ReportingSettings.WindowsAuthentication, configuration.ReportingSettings.UserName, configuration.ReportingSettings.Password);
            IImpersonator impersonator = ImpersonationFactory.CreateSqlImpersonator(configuration.ReportingSettings.UserName, configuration.ReportingSettings.Password, configuration.ReportingSettings.WindowsAuthentication);
            return new BulkCopyManager(connectionString, configuration.AuditSystemSettings.ContainerName, configuration.Id, impersonator);
        }

        public static SingleInstance CreateSitSyncHandle(string serverName, string database, Guid auditedSystemId)
        {
            // The parts are joined with no separator, e.g. "ADA.SIT_SYNC" + "srv" + "db1" + the
            // GUID, and only the string hash goes into the handle name, so two processes share a
            // handle only when their runtime hashes the same string to the same value.
            SingleInstance result = new SingleInstance(SynchronizationHelper.CreateGlobalWaitHandleName(string.Format("{0}{1}{2}{3}", "ADA.SIT_SYNC", serverName, database, auditedSystemId).GetHashCode().ToString()));
            return result;
        }

        public static void RemoveUnusedSessionItems(CommonContainerConfiguration configuration)
        {
            try
            {
                Trace.TraceInformation("Trying to delete unused session items...");
                BulkCopyManager bulkCopyManager = CreateBulkCopyManager(configuration);
                // A negative id means no zero session exists; it is logged and the method still
                // goes on with that id.
                int zeroSessionId = bulkCopyManager.GetZeroSessionId(configuration.AuditSystemSettings.ContainerName, configuration.CommonSettings.Meta.ProductId);
                if (zeroSessionId < 0)
                {
                    Trace.TraceInformation("Zero session is missing for container: " + configuration.AuditSystemSettings.ContainerName);
                }
                Trace.TraceInformation(string.Format("ZeroSessionId is {0}", zeroSessionId));
                System.Collections.Generic.List<string> sessionItems = bulkCopyManager.GetSessionItems(zeroSessionId);
                // A null list means there is nothing to delete.
                if (sessionItems != null)
                {
                    foreach (string sessionItem in sessionItems)
                    {
                        string itemName = SitDatabaseHelper.GetOriginalItemName(sessionItem, null);
                        // An item is kept when any scope name matches its original name ignoring
                        // case, so "Domain" keeps an item named for "DOMAIN".
                        if (!configuration.ScopeCommonSettings.Any((ScopeCommonSettings scope) => string.Compare(scope.Name, itemName, StringComparison.OrdinalIgnoreCase) == 0))
                        {
                            Trace.TraceInformation("Deleting item session " + sessionItem);
                            bulkCopyManager.DeleteSessionItem(zeroSessionId, sessionItem);
                        }
                    }
                }
                Trace.TraceInformation("Search for the unused session items has been completed.");
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("Error during removing unused session items. Reason [{0}]", ex));
                // The exception is rethrown after it is logged, so callers still see the failure.
                throw;
            }
        }

        /// <summary>
        /// Returns true when there is no zero session for the product, or when IsSessionOutdated
        /// says so. A null list is skipped by the null-conditional calls, and a non-null list is
        /// cleared and then refilled.
        /// </summary>
        public static bool ZeroSessionNeedsToBeReuploaded(CommonContainerConfiguration configuration, int productId, DateTime sessionTime, ref System.Collections.Generic.List<ScopeCommonSettings> scopesNotInSession)
        {
            try
            {
                scopesNotInSession?.Clear();
                BulkCopyManager bulkCopyManager = CreateBulkCopyManager(configuration);
                // The query runs inside AddRange and makes one existence check per configured
                // scope, using the full item name of each scope.
                scopesNotInSession?.AddRange(from scope in configuration.ScopeCommonSettings
                                             where !bulkCopyManager.IfItemZeroSessionExists(productId, SitDatabaseHelper.GetFullItemName(scope.Name))
                                             select scope);
                if (bulkCopyManager.IfZeroSessionExists(productId))
                {
                    DateTime zeroSessionFullDateTime = bulkCopyManager.GetZeroSessionFullDateTime(productId);
                    return ADSitHelper.IsSessionOutdated(sessionTime, zeroSessionFullDateTime, configuration.AuditSystemSettings.StateInTimeSettings.ImportDays);
                }
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("Error during defining if zero session is outdated. Reason [{0}]", ex));
                throw;
            }
        }

        public static void ValidateDatabaseVersion(CommonContainerConfiguration config)
        {
            Ellavan.ADA.Common.DBReporting.DatabaseValidator.ValidateDatabaseVersion(config.ReportingSettings.SqlServerInstance, config.ReportingSettings.Database, config.ReportingSettings.WindowsAuthentication, config.ReportingSettings.UserName, SecureStringServices.SecureStringToString(config.ReportingSettings.Password), config.CommonSettings.Meta.DatabaseVersion);
        }

        /// <summary>
        /// Returns false when currentTime is not later than the zero session time, and true when
        /// importDays is zero. Otherwise it returns true when more than importDays whole days have
        /// passed. An exception gives true.
        /// </summary>
        private static bool IsSessionOutdated(DateTime currentTime, DateTime zeroSessionTime, int importDays)
        {
            TimeSpan timeSpan = default(TimeSpan);
            bool isOutdated = false;
            try
            {
                string format = "Verifying if session is outdated or not: currentTime: '{0}', zeroSessionTime: {1}, ImportDays: {2}";
                object[] formatArgs = new object[3]
                {
                currentTime.ToString(),
                zeroSessionTime.ToString(),
                importDays.ToString()
                };
                Trace.TraceInformation(format, formatArgs);
                if (DateTime.Compare(currentTime, zeroSessionTime) <= 0)
                {
                    return isOutdated;
                }
                timeSpan = currentTime - zeroSessionTime;
                // e.g. with importDays 10, a gap of 10.5 days returns true, while exactly 10.0
                // days returns false because the comparison is strict.
                isOutdated = ((importDays != 0) ? (timeSpan.TotalDays > importDays) : true);
                return isOutdated;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Error occurred while checking if zero sessions is outdated: {0}", new object[1]
                {
                ex.ToString()
                });
                // When the check fails, the session is taken as outdated, which leads callers to
                // upload it again.
                return true;
            }
        }
    }
}
