/*
 * Builds Group Policy changes by comparing the GP snapshot directories derived from the previous
 * and current AD snapshots. Each change is stamped with a system subject timed at the current
 * snapshot. Any exception in this sequence is logged as an error and not rethrown, so GetChanges
 * always returns a collection: empty if the failure came before the comparison, and whatever the
 * comparison produced if it came later.
 */
namespace Ellavan.ADA.GroupPolicy.ChangeProviders
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Ellavan.ADA.AuditDataModel;
    using Ellavan.ADA.Common;
    using Ellavan.ADA.Common.Logging;
    using Ellavan.ADA.Common.Resources;
    using Ellavan.ADA.Common.Snapshot;
    using ADA.GroupPolicyReportingLibrary.Common;
    using Ellavan.Auditing.Services.EllavanLogging;
    using Ellavan.Common.Services.Threading;

    /// <summary>
    /// Changes provider using snapshots as data storage
    /// </summary>
    internal class BaseSnapshotGroupPolicyChangesProvider
    {
        private readonly ILogger logger;

        private readonly CTaskInfo taskInfo;

        private readonly ISnapshotInfoProvider snapshotInfoProvider;

        /// <summary>
        /// May be null because the constructor parameter defaults to null; it is passed unchanged
        /// to the change builder.
        /// </summary>
        private readonly ICancellationToken cancellationToken;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseSnapshotGroupPolicyChangesProvider"/> class.
        /// </summary>
        /// <param name="snapshotInfoProvider">Current and previous GP Snapshots explorer</param>
        public BaseSnapshotGroupPolicyChangesProvider(CTaskInfo taskInfo, ISnapshotInfoProvider snapshotInfoProvider, ILogger logger, ICancellationToken cancellationToken = null)
        {
            this.taskInfo = taskInfo;
            this.snapshotInfoProvider = snapshotInfoProvider;
            this.logger = logger;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Gets the changes.
        /// </summary>
        public GPChanges GetChanges()
        {
            var changes = new GPChanges();

            var builder = new GPChangeBuilder(taskInfo.DomainName, this.cancellationToken);
            try
            {
                var snapshots = snapshotInfoProvider.GetSnapshotInfo();
                var firstGpSnapshotPath = GPSnapshot.GetGPSnapshotFromADSnapshot(snapshots.Previous.Name);
                var secondGpSnapshot = GPSnapshot.GetGPSnapshotFromADSnapshot(snapshots.Current.Name);
                // If either GP snapshot directory is missing, the empty collection created above
                // is returned and nothing is logged.
                if (Directory.Exists(firstGpSnapshotPath) && Directory.Exists(secondGpSnapshot))
                {
                    changes = builder.Compare(firstGpSnapshotPath, secondGpSnapshot);
                    foreach (var change in changes)
                    {
                        var subject = Subject.CreateSystemSubject();
                        // Every change gets the current snapshot's time as its modification time,
                        // with the system account as initiator.
                        subject.ModificationTime = this.snapshotInfoProvider.GetSnapshotInfo().Current.TimeOfSnapshot;
                        change.Subjects.Add(subject);
                    }

                    // Problems the builder collected while reading the dumps are reported as a
                    // warning after a comparison that succeeded.
                    LogDumpsError(logger, taskInfo.DomainName, builder.UpdateErrorString());
                }
            }
            catch (Exception ex)
            {
                logger.LogRecord(new ServiceRecord(ex.Message, taskInfo.DomainName, Status.Error, ChangeProviderType.GpProvider.ToString())); 
            }

            return changes;
        }

        /// <summary>
        /// Writes a trace error and logs a warning record for the given domain, and does nothing
        /// when the error string is null or empty.
        /// </summary>
        public static void LogDumpsError(ILogger loggerArg, string domainName, string updateErrorString)
        {
            if (!string.IsNullOrEmpty(updateErrorString))
            {
                var traceError = string.Format(ADCR_RESOURCES.STR_DUMP_INVALID, @"GPO", updateErrorString) + "." ;
                Trace.TraceError(traceError);
                loggerArg.LogRecord(new ServiceRecord(traceError, domainName, Status.Warning, ProductModule.GP.ToString(), ChangeProviderType.GpProvider.ToString()));
            }
        }
    }
}
