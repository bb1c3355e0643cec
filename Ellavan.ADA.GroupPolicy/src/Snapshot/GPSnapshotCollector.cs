/*
 * Collects a Group Policy snapshot through GPSnapshot.SaveSnapshotAndHandleErrors and returns its
 * name, time and error log name as snapshot information. Every public Collect overload ends in
 * CollectInternal, which passes an include flag and an optional list of policy ids; a single
 * policy id becomes an include list of one. Each collection replaces the stored result list, and
 * IsFailedPolicy scans that list, so it reflects only the latest collection and needs a Collect
 * call to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.Tracing;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.GroupPolicy.Snapshot
{
    internal class GPSnapshotCollector : IGpSnapshotCollector, ISnapshotCollector
    {
        private readonly CTaskInfo taskInfo;
        private readonly DataCollectionType dataCollectionType;

        /// <summary>
        /// Holds the policy results of the latest collection; it is replaced, not merged, on each
        /// call.
        /// </summary>
        private IEnumerable<GroupPolicyResult> snapshotResults;

        public GPSnapshotCollector(CTaskInfo taskInfo, DataCollectionType dataCollectionType)
        {
            this.taskInfo = taskInfo;
            this.dataCollectionType = dataCollectionType;
        }

        public IEnumerable<GroupPolicyResult> SnapshotResults => snapshotResults;

        private void SetSnapshotResults(IEnumerable<GroupPolicyResult> @out) => this.snapshotResults = @out;

        public ISnapshotInformation Collect()
        {
            // The snapshot time is the current local time converted to UTC.
            return this.Collect(DateTime.Now.ToUniversalTime());
        }

        public ISnapshotInformation Collect(DateTime timeOfSnapshot, Guid? policyId = null)
        {
            var policyIds = new List<Guid>();

            // With an id, only that policy is requested; without one, the include flag is false
            // and no id list is passed.
            if (policyId != null)
            {
                policyIds.Add(policyId.Value);
                return CollectIncludePolicy(timeOfSnapshot, policyIds);
            }

            return this.CollectInternal(timeOfSnapshot, false, null);
        }

        public ISnapshotInformation CollectIncludePolicy(DateTime timeOfSnapshot,
            IEnumerable<Guid> policyIds)
        {
            return this.CollectInternal(timeOfSnapshot, true, policyIds);
        }

        public ISnapshotInformation CollectExcludePolicy(DateTime timeOfSnapshot,
            IEnumerable<Guid> policyIds)
        {
            return this.CollectInternal(timeOfSnapshot, false, policyIds);
        }

        public static bool IsFailedPolicy(IGpSnapshotCollector gpSnapshotCollector, Guid policyId)
        {
            // True only if some result has this id and a Failure result.
            return gpSnapshotCollector.SnapshotResults.Any(r =>
            {
                // A result whose Id is not a valid Guid string is treated as not matching rather
                // than throwing.
                if (!Guid.TryParse(r.Id, out Guid id))
                    return false;

                return id.Equals(policyId) && r.Result == GroupPolicyGenerationResult.Failure;
            });
        }

        private ISnapshotInformation CollectInternal(DateTime timeOfSnapshot, bool includePolicies,
            IEnumerable<Guid> policyIds)
        {
            using (var collectTimeDiagnostic = new TimeDiagnostic("Collecting GP snapshot"))
            {
                string name;
                string errorLogName;
                IEnumerable<GroupPolicyResult> policyResults;
                // The out values give the snapshot name, the error log name and the per-policy
                // results used below.
                GPSnapshot.SaveSnapshotAndHandleErrors(taskInfo, timeOfSnapshot,
                    out name, out errorLogName, out policyResults, dataCollectionType, includePolicies, policyIds);
                this.SetSnapshotResults(policyResults);
                var snapInfo = new SnapshotInformation
                {
                    Name = name,
                    TimeOfSnapshot = ADSnaps_Shared_functions.ParseSnapshotDateTime(name),
                    ErrorLogName = errorLogName
                };
                return snapInfo;
            }
        }
    }
}
