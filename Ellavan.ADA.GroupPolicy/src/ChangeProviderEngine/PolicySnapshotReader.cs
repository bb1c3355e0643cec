using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.Tracing;
using System;
using System.Diagnostics;
using System.Linq;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    // ReSharper disable ArrangeThisQualifier

    /// <summary>
    /// The policy reader
    /// </summary>
    internal class PolicySnapshotReader
    {
        private IGpReportReader _reportReader;
        private ISnapshotInformationManager _snapshotManager;
        /// <summary>
        /// Initializes a new instance of the <see cref="PolicySnapshotReader" /> class.
        /// </summary>
        /// <param name="reportReader">The report reader.</param>
        /// <param name="snapshotManager">The snapshot manager.</param>
        public PolicySnapshotReader(IGpReportReader reportReader, ISnapshotInformationManager snapshotManager)
        {
            SetReportReader(reportReader);
            SetSnapshotManager(snapshotManager);
        }
        private IGpReportReader GetReportReader()
        {
            var instance = this;
            return instance._reportReader;
        }
        private void SetReportReader(IGpReportReader reportReader)
        {
            _reportReader = reportReader;
        }
        private ISnapshotInformationManager GetSnapshotManager()
        {
            var instance = this;
            return instance._snapshotManager;
        }
        private void SetSnapshotManager(ISnapshotInformationManager snapshotManager)
        {
            _snapshotManager = snapshotManager;
        }

        /// <summary>
        /// Reads the previous.
        /// </summary>
        /// <param name="currentSnapshot">The current snapshot.</param>
        /// <param name="policyId">The policy identifier.</param>
        /// <returns></returns>
        public SnapshotInformation ReadPrevious(SnapshotInformation currentSnapshot, Guid policyId)
        {
            // The search starts from the snapshot before the current one, so the current snapshot
            // is never returned.
            var snapshot = GetSnapshotManager().Previous(currentSnapshot);
            Trace.TraceInformation($"Read previous snapshot for guid {policyId}");
            // The loop walks back until it finds a snapshot containing the policy. It returns null
            // when none does, and each step reads a whole report.
            using (new TimeDiagnostic())
                while (snapshot != null)
                {
                    if (HasPolicy(snapshot, policyId))
                        break;
                    snapshot = GetSnapshotManager().Previous(snapshot);
                }
            return snapshot;
        }

        /// <summary>
        /// Determines whether the specified snapshot has policy by identifier.
        /// </summary>
        /// <param name="snapshotInformation">The snapshot information.</param>
        /// <param name="policyId">The policy identifier.</param>
        /// <returns>
        /// 	<c>true</c> if the specified snapshot information has policy id; otherwise, <c>false</c>.
        /// </returns>
        public bool HasPolicy(SnapshotInformation snapshotInformation, Guid policyId)
        {
            // Each entry's m_strGUID must parse as a guid, or the whole check throws.
            return GetReportReader().Read(snapshotInformation.Name).Any(d => policyId.Equals(new Guid(d.m_strGUID)));
        }
    }
    // ReSharper restore ArrangeThisQualifier
}
