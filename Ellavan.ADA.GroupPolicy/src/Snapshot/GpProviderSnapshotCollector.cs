/*
 * Runs one Group Policy snapshot collection for a domain task and records the outcome in the
 * shared GroupPolicySnapshotInformation object. When GPMC is not installed, it logs a failure and
 * leaves that shared record unchanged. Otherwise it collects through GroupPolicySnapshotCollector
 * against the given or shared Active Directory snapshot information, copies the result's name,
 * time and error log name into the shared record, and logs each error log entry as a failure.
 * Exceptions are traced and logged, never rethrown; if one occurs before the record is stored, the
 * record is filled from the Active Directory snapshot information.
 */
using System;
using System.Diagnostics;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.GroupPolicy.Snapshot
{
    internal sealed class GpProviderSnapshotCollector
    {
        private static readonly TimeSpan DefaultGPSnapshotLifetime = TimeSpan.FromMinutes(5);

        private readonly CTaskInfo taskInfo;
        private ILogger logger;
        private DataCollectionType dataCollectionType;

        public GpProviderSnapshotCollector(CTaskInfo taskInfo, ILogger logger, DataCollectionType dataCollectionType)
        {
            this.taskInfo = taskInfo;
            this.logger = logger;
            this.dataCollectionType = dataCollectionType;
        }

        private CTaskInfo TaskInfo => taskInfo;

        public void CollectGroupPolicySnapshot(ISnapshotInformation gpoSnap = null)
        {
            Trace.TraceInformation("Collecting GP Snapshot...");
            // With no argument, the shared Active Directory snapshot information is used as the
            // base for the collection.
            if (gpoSnap == null)
            {
                gpoSnap = Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation;
            }
            

            // Tells the catch block whether the shared record already holds the new snapshot, so a
            // later failure in HandleErrorLog does not overwrite it.
            bool gpSnapshotStored = false;
            try
            {
                // In this branch the shared GP record keeps whatever it held before.
                if (!GPMCInstallChecker.IsGPMCInstalled())
                {
                    string message = GPMCInstallChecker.Get_NO_GPMC_ErrorText(false);

                    logger.LogRecord(new ServiceRecord(message, TaskInfo.DomainName,
                        Status.Failure, ChangeProviderType.GroupPolicy.ToString()));

                    Trace.TraceError(message);
                }
                else
                {
                    var gpoSnapshotCollector = new GroupPolicySnapshotCollector(this.TaskInfo, gpoSnap,
                        dataCollectionType);
                    var snapshot = gpoSnapshotCollector.Collect();
                    // The shared GroupPolicySnapshotInformation object is changed in place, so
                    // other readers of SharedData see the new values.
                    StoreLatestGroupPolicySnapshot(TaskInfo.ContainerId, snapshot,
                        Singleton<SuperSettings>.Instance.SharedData.GroupPolicySnapshotInformation);
                    gpSnapshotStored = true;

                    // Runs only after the record is stored, so errors listed in the log do not
                    // undo the stored snapshot.
                    HandleErrorLog(snapshot.ErrorLogName, TaskInfo.DomainName);
                }
            }
            catch (Exception ex)
            {
                // On an exception before the GP snapshot is stored, the GP record is pointed at the
                // AD snapshot information. The latest record always names a snapshot, and the
                // exception is logged, not rethrown.
                if (!gpSnapshotStored)
                {
                    StoreLatestGroupPolicySnapshot(TaskInfo.ContainerId,
                        Singleton<SuperSettings>.Instance.SharedData.ActiveDirectorySnapshotInformation,
                        Singleton<SuperSettings>.Instance.SharedData.GroupPolicySnapshotInformation);
                }
                Trace.TraceError("Error on collecting GPO Snapshot. Domain: " + TaskInfo.DomainName + " Message: " +
                                 ex.ToString());

                logger.LogRecord(new ServiceRecord(string.Format(EllavanLoggingRecords.FailedCollectGpChangesWithMessage,
                    ex.Message), TaskInfo.DomainName, Status.Exception, ChangeProviderType.GroupPolicy.ToString()));
            }

            Trace.TraceInformation("GP Snapshot has been collected");
        }

        /// <summary>
        /// Copies the name, time and error log name from any snapshot information into the GP
        /// record.
        /// </summary>
        private static void StoreLatestGroupPolicySnapshot(Guid containerId,
            ISnapshotInformation activeDirectorySnapshot,
            SnapshotInformation groupPolicySnapshot)
        {
            StoreLatestGroupPolicySnapshot(groupPolicySnapshot, activeDirectorySnapshot.Name,
                activeDirectorySnapshot.TimeOfSnapshot, activeDirectorySnapshot.ErrorLogName);
        }

        /// <summary>
        /// Mutates the given object rather than replacing it; the caller passes the shared settings
        /// instance.
        /// </summary>
        private static void StoreLatestGroupPolicySnapshot(SnapshotInformation groupPolicySnapshot,
            string adSnapshotName,
            DateTime timeOfSnapshot, string errorLogName)
        {
            groupPolicySnapshot.Name = adSnapshotName;
            groupPolicySnapshot.TimeOfSnapshot = timeOfSnapshot;
            groupPolicySnapshot.ErrorLogName = errorLogName;
        }
        
        private void HandleErrorLog(string groupPolicyErrorLogName, string domainName)
        {
            string errorMessage;

            // Each entry of the error log file produces one trace line and one Failure record.
            foreach (var entry in new FileBasedCollection(groupPolicyErrorLogName))
            {
                errorMessage = entry;

                const string traceFormat = "GPO Errorlog for container {0} - {1}. Exclude from report: {2}";
                Trace.TraceInformation(traceFormat, groupPolicyErrorLogName, errorMessage, domainName);

                logger.LogRecord(new ServiceRecord(
                    string.Format(EllavanLoggingRecords.FailedCollectGpChangesWithMessage, errorMessage), domainName,
                    Status.Failure, ChangeProviderType.GroupPolicy.ToString()));
            }
        }
    }
}
