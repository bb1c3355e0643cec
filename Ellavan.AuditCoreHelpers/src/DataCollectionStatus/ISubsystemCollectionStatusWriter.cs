/*
 * Records a subsystem's collection state stamped with the current time, with an optional
 * description and per-scope results keyed by Guid.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.AuditCoreHelpers.DataCollectionStatus
{
    public interface ISubsystemCollectionStatusWriter
    {
        void SetStateOfCurrentTime(
            ManagedObjectsDataCollectionState state,
            string description = null,
            Dictionary<Guid, DataCollectionResult> scopeStatuses = null);
    }
}
