/*
 * Uploads the newest state-in-time snapshots to the reporting SQL database, but only when
 * reporting and state-in-time are both enabled. UploadSnapshot builds an impersonating database
 * operator from the reporting settings, removes session items of scopes that are no longer
 * configured, and asks a StateInTimeUploader whether any scope needs a session update. If one
 * does, it takes a named lock for each scope. When another holder already has a scope's lock, it
 * cancels a same-named token and then waits for that lock. Last, it waits on one lock keyed by
 * server, database and the Azure AD audited-system id, releases the scope locks, and runs the
 * upload under that lock.
 */
using JetBrains.Annotations;
using Microsoft.Azure.AD.IdentityProtection.Audit.DataModel.Implementation;
using Microsoft.Practices.EnterpriseLibrary.Common.Utility;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.AzureApi;
using Ellavan.Common.DatabaseServices.SharedParameters;
using Ellavan.Common.DatabaseServices.StateInTime;
using Ellavan.Common.NationalClouds;
using Ellavan.Common.Services.Impersonation;
using Ellavan.Common.Services.Security;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.O365.AzureAd.AzureAdHelper;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;
using Ellavan.O365.AzureAd.Snapshot;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;

namespace Ellavan.O365.AzureAd.StateInTime
{
    #region SnapshotUploadHelper

    public class StateInTimeSnapshotUploadHelper
    {
        #region Fields

        /// <summary>
        /// Fixed prefix for every wait-handle name built below, so each run of this helper derives
        /// the same names for the same scope or the same database.
        /// </summary>
        private static readonly Guid m_id = new Guid("B531BED8-FDDD-41E8-84E4-D9D355CE9C40");

        #endregion

        #region Methods

        /// <summary>
        /// Passes the calling thread's current priority, so the priority assignment in the main
        /// overload leaves it unchanged.
        /// </summary>
        public static bool UploadSnapshot(CommonContainerConfiguration commonContainerConfiguration)
        {
            return UploadSnapshot(commonContainerConfiguration, Thread.CurrentThread.Priority);
        }

        /// <summary>
        /// Returns false when a feature switch is off, when no scope needs an update, or when the
        /// uploader fails; otherwise returns the uploader's result. The priority set on the current
        /// thread is not restored on return.
        /// </summary>
        public static bool UploadSnapshot(CommonContainerConfiguration commonContainerConfiguration, ThreadPriority threadPriority)
        {
            // Collects the scope locks so the outer finally can dispose them even when an
            // exception leaves the loop part way.
            var tryGetInstaceList = new List<SingleInstance>() ;

            // Both switches must be on; if either is off, nothing is touched, not even the
            // database.
            if (!commonContainerConfiguration.ReportingSettings.Enabled ||
                !commonContainerConfiguration.AuditSystemSettings.StateInTimeSettings.Enabled)
            {
                System.Diagnostics.Trace.TraceInformation(
                    "StateInTime: StateInTime feature is disabled, stop snapshots uploading.");
                return false;
            }

            try
            {
                System.Diagnostics.Trace.TraceInformation("StateInTime: Start UploadSnapshot, current thread priority = " + Thread.CurrentThread.Priority);

                // Set before any database work, so pruning, the update check and the upload all
                // run at the requested priority.
                Thread.CurrentThread.Priority = threadPriority;
                System.Diagnostics.Trace.TraceInformation("StateInTime: Try to set snapshot thread priority to: " + Thread.CurrentThread.Priority);

                // This one operator backs both the pruning step and the AzureDatabaseManager that
                // the uploader uses.
                var dbManager = CreateDbManager(commonContainerConfiguration);

                //actualize name/guid
                PrepareDatabaseForSynhronization(commonContainerConfiguration, dbManager);
                
                // No cancellation token is passed, so the uploader holds a null token.
                var uploader =  new StateInTimeUploader(commonContainerConfiguration, new AzureDatabaseManager(commonContainerConfiguration, dbManager), threadPriority);

                // Returns before any lock is taken, so when nothing changed, other runs are
                // neither blocked nor cancelled.
                if (!uploader.IsSessionUpdateRequired())
                    return false;

                foreach (var scopeCommonSettingse in commonContainerConfiguration.ScopeCommonSettings)
                {
                    // For a scope whose Id is X, the handle name comes from
                    // "<m_id>_UpdateSessions_X" and the token from "cancellationToken_X". Both
                    // depend only on the scope, so two runs for the same scope share them.
                    var singleInstanceObject = new SingleInstance(SynchronizationHelper.CreateGlobalWaitHandleName(
                        string.Format("{0}_UpdateSessions_{1}", m_id, scopeCommonSettingse.Id)));
                    tryGetInstaceList.Add(singleInstanceObject);
                    var cancellationToken = new InterProcessCancellationTokenSource(
                        String.Format(
                            "cancellationToken_{0}", scopeCommonSettingse.Id));

                    // A zero timeout makes this a non-blocking attempt. On failure the current
                    // holder's token is cancelled, and this call then waits with no time limit
                    // until the scope lock is free.
                    if (!singleInstanceObject.TryMakeSingleInstance(0))
                    {
                        System.Diagnostics.Trace.TraceInformation("StateInTime: Got a new request to update a state-in-time session for the '{0}' scope, an old request will be canceled immediatley.", scopeCommonSettingse.Id);
                        cancellationToken.Cancel();
                        singleInstanceObject.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);
                    }
                }

                // One lock covers the whole reporting database and the Azure AD audited system,
                // whatever the scope, so only one upload writes there at a time.
                var instance = GetSingleInstanceForAzureAd(commonContainerConfiguration.ReportingSettings.SqlServerInstance,
                            commonContainerConfiguration.ReportingSettings.Database,
                            AzureAdConfigurationProvider.AzureAdAuditedSystemGuid);
                try
                {
                    instance.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);

                    // Scope locks are released only once the database-wide lock is held, so a
                    // newer request for a scope can take that scope's lock while this upload runs.
                    tryGetInstaceList.ForEach(e=>e.Dispose());
                    // Clearing the list stops the outer finally from disposing these locks a
                    // second time.
                    tryGetInstaceList.Clear();

                    return uploader.Upload();
                }
                finally
                {
                    if (instance != null)
                    {
                        instance.Dispose();
                    }
                }
            }
            finally
            {
                // Covers exits before the database-wide lock is reached, such as an early return
                // or an exception inside the loop.
                tryGetInstaceList.ForEach(singleInstance => singleInstance.Dispose());
                tryGetInstaceList.Clear();
            }
        }

        private static SingleInstance GetSingleInstanceForAzureAd(
			[NotNull] String dbServer,
			[NotNull] String database,
			Guid auditSystemId)
        {
            // The hashed input joins the prefix, server, database and audited-system id, as in
            // "<m_id>_UpdateSessions_srv_db_<id>". Callers with the same three values get the same
            // lock, and any difference gives a separate one.
            var singleInstance = new SingleInstance(
                SynchronizationHelper.CreateGlobalWaitHandleName(
                    Hash.CreateSHA1Hash(string.Format("{0}_UpdateSessions_{1}_{2}_{3}", m_id, dbServer, database, auditSystemId))));
            return singleInstance;
        }

        /// <summary>
        /// Uses the reporting credentials twice: in the connection string and for the impersonator
        /// that wraps the operator. The connection timeout comes from a new
        /// ConnectionTimeoutSettings.
        /// </summary>
        internal static DatabaseOperator CreateDbManager(CommonContainerConfiguration commonContainerConfiguration)
        {
            var sqlConnection = BuildConnectionString(
                commonContainerConfiguration.ReportingSettings.SqlServerInstance,
                commonContainerConfiguration.ReportingSettings.Database,
                commonContainerConfiguration.ReportingSettings.WindowsAuthentication,
                commonContainerConfiguration.ReportingSettings.UserName,
                commonContainerConfiguration.ReportingSettings.Password);


            return new ImpersonatedDatabaseOperator(
                ImpersonationFactory.CreateImpersonator(commonContainerConfiguration.ReportingSettings.UserName,
                    commonContainerConfiguration.ReportingSettings.Password,
                    commonContainerConfiguration.ReportingSettings.WindowsAuthentication),
                SQLProvider.sProvider,
                sqlConnection,
                new ConnectionTimeoutSettings().ConnectionTimeout);
        }

        /// <summary>
        /// With Windows authentication, integrated security is switched on and no user name or
        /// password is written into the string. Otherwise both are set as SQL login credentials,
        /// with the secure string turned into plain text. The application name is a fixed label.
        /// </summary>
        private static String BuildConnectionString(String dbServer, String database, Boolean isWindowsAuthEnabled,
            String userName, System.Security.SecureString userPassword)
        {
            var connectionString = new SqlConnectionStringBuilder();
            connectionString.DataSource = dbServer;
            connectionString.InitialCatalog = database;
            connectionString.IntegratedSecurity = isWindowsAuthEnabled;
            connectionString.ApplicationName = "ADAudit2008_StateInTimeUploader";

            if (!isWindowsAuthEnabled)
            {
                connectionString.UserID = userName;
                connectionString.Password = SecureStringServices.SecureStringToString(userPassword);
            }

            return connectionString.ConnectionString;
        }

        /// <summary>
        /// Removes the session items of scopes that are no longer configured.
        /// </summary>
        private static void PrepareDatabaseForSynhronization(CommonContainerConfiguration commonContainerConfiguration, DatabaseOperator dbManager)
        {
            // Binds the container name, product id and container id to the operator for the
            // synchronisation manager.
            var sessionActualizationManager = new DatabaseSynchronizationManagerSettings()
            {
                ContainerName = commonContainerConfiguration.AuditSystemSettings.ContainerName,
                ProductId = commonContainerConfiguration.CommonSettings.Meta.ProductId,
                ContainerId = commonContainerConfiguration.AuditSystemSettings.ContainerId,
                DbManager = dbManager
            };

            try
            {
                var sessionActualizator = new DatabaseSynchronizationManager(sessionActualizationManager);

                // Scope names, not ids, define what counts as still configured; session items for
                // any other name are the ones removed.
                IEnumerable<string> scopes =
                    commonContainerConfiguration.ScopeCommonSettings.Select(name => name.Name);

                // SitDatabaseHelper.GetOriginalItemName is passed as the mapping applied to stored
                // item names.
                sessionActualizator.RemoveAzureUnusedSessionItems(scopes, colItemName => SitDatabaseHelper.GetOriginalItemName(colItemName));
            }
            catch (Exception exception)
            {
                //we already have a state-in-time database, never mind this exception and try to work with it
                System.Diagnostics.Trace.TraceError(
                    $"StateInTime: Exception during synchronising {commonContainerConfiguration.AuditSystemSettings.ContainerName} session-base: {exception}");
            }
        }

        #endregion
    }

    #endregion
}
