/*
 * Stored cache of policy history entries looked up by object GUID. Load and Save move it between
 * storage and memory, and Add, Remove and TryGet edit it in between.
 */
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Auditing.Data.ActivityRecord;
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    interface IPolicyHistoryCacheConfiguration
    {
        void Load();

        void Save();

        void Add(PolicyHistoryCache item, ISnapshotInformation snapshotInformation);

        void Remove(Guid objectId);

        bool TryGet(Guid objectId, out PolicyHistoryCache item);

        IEnumerable<PolicyHistoryCache> PolicyCache { get; }
    }
}
