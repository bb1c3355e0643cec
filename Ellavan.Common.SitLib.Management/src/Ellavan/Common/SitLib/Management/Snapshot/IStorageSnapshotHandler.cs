/*
 * Contract for reading, writing and deleting snapshot records for a container configuration, in
 * three groups: LTA snapshots, zero-session snapshots keyed by a session time, and STA snapshots,
 * which this interface only lets callers read.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCoreHelpers.CommonTypes;
using Ellavan.Common.SitLib.Management.Configuration;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.Common.SitLib.Management.Snapshot
{
    public interface IStorageSnapshotHandler
    {
        IEnumerable<SnapshotInformation> ReadLTASnapshots(CommonContainerConfiguration containerConfiguration);

        /// <summary>
        /// Narrows the LTA read to one scope and one session time.
        /// </summary>
        IEnumerable<SnapshotInformation> ReadLTASnapshots(CommonContainerConfiguration containerConfiguration, ScopeCommonSettings scope, DateTime sessionTime);

        void WriteLTASnapshots(CommonContainerConfiguration containerConfiguration, IEnumerable<SnapshotInformation> snapshots);

        void DeleteLTASnapshots(CommonContainerConfiguration containerConfiguration, IEnumerable<SnapshotInformation> snapshots);

        IEnumerable<SnapshotInformation> ReadZeroSessionSnapshots(CommonContainerConfiguration containerConfiguration, DateTime sessionTime);

        void WriteZeroSessionSnapshots(CommonContainerConfiguration containerConfiguration, IEnumerable<SnapshotInformation> snapshots, DateTime sessionTime);

        /// <summary>
        /// Zero-session snapshots are deleted by session time alone, while LTA deletion takes the
        /// snapshot list to remove.
        /// </summary>
        void DeleteZeroSessionSnapshots(CommonContainerConfiguration containerConfiguration, DateTime sessionTime);

        IEnumerable<SnapshotInformation> ReadSTASnapshots(CommonContainerConfiguration containerConfiguration);
    }
}
