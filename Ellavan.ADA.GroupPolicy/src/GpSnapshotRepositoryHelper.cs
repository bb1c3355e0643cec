/*
 * Finds the most recent Group Policy snapshot of a scope in its snapshot index, optionally
 * filtered by how it was collected, and checks whether the latest full one is new.
 * GetLastCollectedGpSnapshot opens the scope's repository index and scans it, and the
 * full-snapshot and per-scope helpers both go through it. The collection kind of each snapshot
 * comes from its stored collect info, which the static gpSnapshotTypes table maps onto
 * GpSnapshotType.
 */
namespace Ellavan.ADA.GroupPolicy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Ellavan.ADA.Common;
    using Ellavan.ADA.Common.Snapshot;
    using Ellavan.ADA.Common.Repository;
    using Ellavan.ADA.Workflow.Common;
    using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

    internal class GpSnapshotRepositoryHelper
    {
        /// <summary>
        /// Gets the last collected full snapshot for the given scope and checks whether it is new.
        /// </summary>
        /// <param name="scope">The scope settings.</param>
        /// <param name="archiveSettings">The audit archive settings.</param>
        /// <param name="lastSnapshots">The known last snapshots by scope name.</param>
        /// <param name="snapshot">The last snapshot.</param>
        /// <returns></returns>
        public static bool TryGetNewFullGpSnapshot(ScopeCommonSettings scope, AuditArchiveSettings archiveSettings, IDictionary<string, SnapshotInformation> lastSnapshots, out SnapshotInformation snapshot)
        {
            // The out value is set even when the result is false, so callers get null when the
            // index holds no full snapshot.
            snapshot = GetLastCollectedFullGpSnapshot(scope, archiveSettings);

            // The && stops first, so IsSnapshotNew only ever sees a non-null snapshot; it is
            // checked against lastSnapshots under scope.Name.
            return snapshot != null && SnapshotRepositoryHelper.IsSnapshotNew(scope.Name, snapshot, lastSnapshots);
        }

        public static SnapshotInformation GetLastCollectedFullGpSnapshot(ScopeCommonSettings scope, AuditArchiveSettings archiveSettings)
        {
            return GetLastCollectedGpSnapshot(scope, archiveSettings, GpSnapshotType.Full);
        }

        public static SnapshotInformation GetLastCollectedGpSnapshot(ScopeCommonSettings scope, AuditArchiveSettings archiveSettings, GpSnapshotType gpSnapshotType)
        {
            var snapshotInformationManager = new SnapshotInformationManager(
                                                RepositoryFactory.CreateStaRepository(archiveSettings, scope.Name, scope.Id).BaseDirectory,
                                                RepositoryFiles.SnapshotIndex,
                                                SnapshotType.GroupPolicy,
                                                true);

            var gpSnapshotCollectInfoManager = new GroupPolicySnapshotCollectInfoManager();

            // For Any the predicate accepts every entry without loading collect info. Otherwise
            // each tested entry loads its collect info through the single manager built above.
            Func<SnapshotInformation, bool> lastSnapshotCheck = x =>
                                                                    {
                                                                        if (gpSnapshotType == GpSnapshotType.Any)
                                                                            return true;

                                                                        return IsGpSnapshotOfType(gpSnapshotCollectInfoManager, x, gpSnapshotType);
                                                                    };

            // LastOrDefault walks the index in order and keeps the final match, so the result is
            // the latest qualifying snapshot, or null if none matches.
            return snapshotInformationManager.Snapshots.LastOrDefault(lastSnapshotCheck);
        }

        public static Dictionary<string, SnapshotInformation> GetLastCollectedFullGpSnapshots(IEnumerable<ScopeCommonSettings> scopes, AuditArchiveSettings archiveSettings)
        {
            // ToDictionary throws ArgumentException if two scopes share a name, and a scope with
            // no full snapshot gets a null value.
            return scopes.ToDictionary(scope => scope.Name, scope => GetLastCollectedFullGpSnapshot(scope, archiveSettings));
        }

        private static bool IsGpSnapshotOfType(IGroupPolicySnapshotCollectInfoManager collectInfoManager, SnapshotInformation snapshot, GpSnapshotType gpSnapshotType)
        {
            var dataCollectionType = GetGpDataCollectionType(collectInfoManager, snapshot);

            return gpSnapshotTypes[dataCollectionType] == gpSnapshotType;
        }

        private static DataCollectionType GetGpDataCollectionType(IGroupPolicySnapshotCollectInfoManager collectInfoManager, SnapshotInformation snapshot)
        {
            GroupPolicySnapshotCollectInfoContainer dataCollectionInformation;
            // A snapshot without loadable collect info counts as Full, so it passes a Full filter
            // and fails a RealTime one.
            if (!collectInfoManager.TryLoad(snapshot.Name, out dataCollectionInformation))
                return DataCollectionType.Full;
            return dataCollectionInformation.CollectionType;
        }

        public enum GpSnapshotType
        {
            Any,
            RealTime,
            Full
        };

        /// <summary>
        /// AdHoc collections are reported as Full, so a snapshot collected AdHoc can be returned by
        /// GetLastCollectedFullGpSnapshot. No source value maps to Any, so IsGpSnapshotOfType never
        /// yields true for it; the lambda handles Any before reaching this table.
        /// </summary>
        private static readonly Dictionary<DataCollectionType, GpSnapshotType> gpSnapshotTypes = new Dictionary<DataCollectionType, GpSnapshotType>
        {
            {DataCollectionType.RealTime, GpSnapshotType.RealTime},
            {DataCollectionType.Full, GpSnapshotType.Full},
            {DataCollectionType.AdHoc, GpSnapshotType.Full}
        };
    }
}
