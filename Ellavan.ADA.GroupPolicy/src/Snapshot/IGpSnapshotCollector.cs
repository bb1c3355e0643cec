/*
 * Extends ISnapshotCollector with a Collect call that takes a timestamp and an optional domain
 * Guid, and exposes GroupPolicyResult items as SnapshotResults.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.ActiveDirectory;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.GroupPolicy.Snapshot
{
    interface IGpSnapshotCollector : ISnapshotCollector
    {
        ISnapshotInformation Collect(DateTime timestamp, Guid? domainGuid = null);
        IEnumerable<GroupPolicyResult> SnapshotResults { get; }
    }
}
