/*
 * Runs a state-in-time upload of Exchange Online permission snapshots into the reporting database
 * and coordinates with other processes through named global synchronization objects.
 * UploadSnapshot returns false when reporting is disabled. Otherwise it prepares the database
 * manager, synchronizes the repository and asks StateInTimeUploader whether any scope needs a new
 * session. It then takes a per-scope single-instance object for every scope, signalling
 * cancellation to a current holder. Next it waits for a database-wide object, releases the
 * per-scope objects and uploads. The finally block disposes whatever per-scope objects are still
 * held on every exit path.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Security;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.ExchangeOnline.StateInTime.Synchronization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Ellavan.O365.ExchangeOnline.StateInTime
{
    public class StateInTimeSnapshotUploadHelper
    {
        /// <summary>
        /// Fixed identifier that forms part of every per-scope synchronization object name built in
        /// UploadSnapshot.
        /// </summary>
        private static readonly Guid ActivityId = new Guid("5b295f6c-706f-403c-9db0-df82bb91d076");

        public static bool UploadSnapshot(CommonContainerConfiguration commonContainerConfiguration)
        {
            // Passes the current thread priority, so the priority assignment in the overload
            // leaves it unchanged.
            return UploadSnapshot(commonContainerConfiguration, Thread.CurrentThread.Priority);
        }

        public static bool UploadSnapshot(CommonContainerConfiguration commonContainerConfiguration, ThreadPriority threadPriority)
        {
            if (!commonContainerConfiguration.ReportingSettings.Enabled)
            {
                Trace.TraceInformation("Reporting is not enabled. Skipping state-in-time data uploading");
                return false;
            }

            List<SingleInstance> singleInstances = new List<SingleInstance>();

            try
            {
                string tracePrefix = @"State-In-Time data collection. ";
                // The previous priority is captured only for the trace message. The thread then
                // runs at the requested priority, and this method does not set it back.
                ThreadPriority priorityToRestore = Thread.CurrentThread.Priority;
                Trace.TraceInformation(tracePrefix + "Setting thread priority to the previous from " + priorityToRestore.ToString());
                Thread.CurrentThread.Priority = threadPriority;
                string tracePrefix2 = @"State-In-Time data collection. ";
                ThreadPriority newPriority = Thread.CurrentThread.Priority;
                Trace.TraceInformation(tracePrefix2 + "Activity is starting, thread priority:" + newPriority.ToString());

                // This manager's storing session is initialized before validation, and the same
                // instance is handed to the uploader through ExchangeOnlineDatabaseManager.
                var databaseManager = SnapshotUploaderFactory.CreateDbManager(commonContainerConfiguration);
                databaseManager.InitializeDatabaseStoringSession(commonContainerConfiguration.CommonSettings.Meta.ProductId);

                // ValidateDatabase traces synchronization failures and does not rethrow them, so a
                // failed synchronization does not stop the upload.
                ValidateDatabase(commonContainerConfiguration);

                var stateInTimeUploader = new StateInTimeUploader(
                    commonContainerConfiguration,
                    new ExchangeOnlineDatabaseManager(commonContainerConfiguration, databaseManager),
                    threadPriority);

                // When no scope needs a session, the method returns before any synchronization
                // object is created; the finally block then runs on an empty list.
                if (!stateInTimeUploader.IsSessionUpdateRequired())
                {
                    return false;
                }

                foreach (var scopeSettings in commonContainerConfiguration.ScopeCommonSettings)
                {
                    var singleInstance = new SingleInstance(
                        SynchronizationHelper.CreateGlobalWaitHandleName(
                            string.Format(@"Global\EllavanAuditor_StateInTimeDiscovery_{0}_{1}", ActivityId, scopeSettings.Id)));
                    singleInstances.Add(singleInstance);
                    var cancellationTokenSource =
                        new InterProcessCancellationTokenSource(string.Format(@"InterProcessCancellationTokenSource_{0}", scopeSettings.Id));
                    // A zero timeout makes this a single non-blocking attempt. If it fails,
                    // cancellation is signalled through the scope's named cancellation source, and
                    // the object is then requested again with an infinite timeout.
                    if (!singleInstance.TryMakeSingleInstance(0))
                    {
                        Trace.TraceInformation("Attempt to create mutex failed. Cancelling running activity for {0}", scopeSettings.Id);
                        cancellationTokenSource.Cancel();
                        singleInstance.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);
                    }
                }

                // The name is derived only from the server instance, the database name and the
                // system GUID, so every call with the same three values uses the same global
                // object.
                using (var globalSingleInstance = CreateDatabaseSynchronizationObject(
                        commonContainerConfiguration.ReportingSettings.SqlServerInstance,
                        commonContainerConfiguration.ReportingSettings.Database,
                        ExchangeOnlineAuditSystemSettings.ExchangeOnlineAuditedSystemGuid
                        ))
                {
                    // The per-scope objects are disposed only after the database-wide object is
                    // requested, and before Upload runs. Clearing the list stops the finally block
                    // from disposing them a second time.
                    globalSingleInstance.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);

                    singleInstances.ForEach(x => x.Dispose());
                    singleInstances.Clear();

                    return stateInTimeUploader.Upload();
                }
            }
            finally
            {
                // This covers the early return and any exception thrown before the using block.
                // After the using block the list is already empty, and this does nothing.
                singleInstances.ForEach(x => x.Dispose());
                singleInstances.Clear();
            }
        }

        private static void ValidateDatabase(CommonContainerConfiguration configuration)
        {
            try
            {
                ExchangeOnlineSnapshotRepositoryHelper.Synchronize(configuration);
            }
            catch (Exception e)
            {
                var message = $"Failed to collect permissions for container '{configuration.AuditSystemSettings.ContainerName}'. {e}";
                Trace.TraceError(message);
            }
        }

        /// <summary>
        /// The formatted name passes through Hash.CreateSHA1Hash before it becomes a global wait
        /// handle name, so the server and database appear in the name only as a hash.
        /// </summary>
        private static SingleInstance CreateDatabaseSynchronizationObject(string reportingDbInstance, string reportingDbName, Guid reportingDbId)
        {
            return new SingleInstance(
                SynchronizationHelper.CreateGlobalWaitHandleName(
                    Hash.CreateSHA1Hash(String.Format(@"Global\EllaVanAuditor_ADSnapshotDatabaseSaveOperation_{0}_{1}_{2}",
                        reportingDbInstance,
                        reportingDbName,
                        reportingDbId)))
                );
        }
    }
}
